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

            try
            {
                Assert.True(service.StopService());
                Assert.Throws<System.ServiceModel.EndpointNotFoundException>(() => service.Sync.IsPersistantsyncRunning());
            }
            finally
            {
                service.StopService();
                service.StartService();
            }
            Assert.True(service.Sync.IsPersistantsyncRunning());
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
            ServiceFixture.WaitFor(() => Directory.Exists(Path.Combine(service.WorkspaceFolder, ".Sync")) ? "opened" : null, 90);
            Assert.True(service.Sync.IsPersistantsyncRunning());
        }

        [Fact]
        public void TheFirstOpenBringsDownWhatTheServerHasAlready()
        {
            Assert.Equal("there before", ServiceFixture.WaitFor(() => File.ReadAllText(Path.Combine(service.WorkspaceFolder, "before.txt")), 60));
        }

        [Fact]
        public void AFileDroppedIntoTheFolderReachesTheServerAndItsDeletionToo()
        {
            var local = Path.Combine(service.WorkspaceFolder, "up.txt");
            var remote = Path.Combine(service.ServerFolder, "up.txt");
            // Once the first sync has brought down what the server had, the folder is watched.
            ServiceFixture.WaitFor(() => File.Exists(Path.Combine(service.WorkspaceFolder, "before.txt")) ? "synced" : null, 90);
            File.WriteAllText(local, "from the folder");

            Assert.Equal("from the folder", ServiceFixture.WaitFor(() => File.ReadAllText(remote), 60));
            File.Delete(local);
            ServiceFixture.WaitFor(() => File.Exists(remote) ? null : "deleted", 90);
        }

        [Fact]
        public void AFileOnTheServerComesDownToTheFolderAndItsDeletionToo()
        {
            var local = Path.Combine(service.WorkspaceFolder, "down.txt");
            var remote = Path.Combine(service.ServerFolder, "down.txt");
            File.WriteAllText(remote, "from the server");

            Assert.Equal("from the server", ServiceFixture.WaitFor(() => File.ReadAllText(local), 60));
            File.Delete(remote);
            ServiceFixture.WaitFor(() => File.Exists(local) ? null : "deleted", 90);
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
