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
            Assert.False(service.Auth.Logon(ServiceFixture.Email, "wrong"));
            Assert.True(service.Auth.Logon(ServiceFixture.Email, ServiceFixture.Password));
        }

        [Fact]
        public void PersistentSyncOpensTheWorkspaceOfTheLoggedOnAccountAsItsFolder()
        {
            ServiceFixture.WaitFor(() => Directory.Exists(Path.Combine(service.WorkspaceFolder, ".Sync")) ? "opened" : null, 60);
            Assert.True(service.Sync.IsPersistantsyncRunning());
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
