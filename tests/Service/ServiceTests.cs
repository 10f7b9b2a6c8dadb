using System.IO;
using Xunit;

namespace SoldeLor.Tests.Service
{
    /// <summary>
    /// The jobs of Service.windows.exe, through its own start under mono-service.
    /// </summary>
    [Collection("Service")]
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void StartsItsWcfHostsAndStopsOnSigterm()
        {
            service.Sync.IsPersistantsyncRunning();

            Assert.True(service.StopService());
            Assert.Throws<System.ServiceModel.EndpointNotFoundException>(() => service.Sync.IsPersistantsyncRunning());
            service.StartService();
            service.Sync.IsPersistantsyncRunning();
        }

        [Fact]
        public void LogonAnswersTrueForTheAccountAndFalseForAWrongPassword()
        {
            // The runtime (crypter, API) is set up 3 s after the start.
            Assert.False(bool.Parse(ServiceFixture.WaitFor(() => service.Auth.Logon(ServiceFixture.Email, "wrong").ToString(), 30)));
            Assert.True(service.Auth.Logon(ServiceFixture.Email, ServiceFixture.Password));
        }

        [Fact]
        public void SyncContractStopsAndStartsPersistentSync()
        {
            Assert.True(service.Sync.StopPersistantSync());
            Assert.False(service.Sync.IsPersistantsyncRunning());
            Assert.True(service.Sync.StartPersistantSync());
            Assert.True(service.Sync.IsPersistantsyncRunning());
        }
    }
}
