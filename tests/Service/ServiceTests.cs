using System;
using System.IO;
using System.Linq;
using System.Threading;
using DB.Client.UoW;
using DB.Data.Connection;
using SoldeLor.Stubs.Controller;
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
            // This first call shows the contract answers while the service runs.
            service.Sync.IsPersistantsyncRunning();

            try
            {
                Assert.True(service.StopService());
                // With the service ended its HTTP endpoint is gone, so a call fails with
                // EndpointNotFoundException.
                Assert.Throws<System.ServiceModel.EndpointNotFoundException>(() => service.Sync.IsPersistantsyncRunning());
            }
            finally
            {
                // StopService returns at once when no live process remains, so this runs whether
                // or not the stop above succeeded. StartService then brings the service back for
                // later tests.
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
            // The workspace folder counts as opened once its .Sync subfolder exists.
            ServiceFixture.WaitFor(() => Directory.Exists(Path.Combine(service.WorkspaceFolder, ".Sync")) ? "opened" : null, 90);
            Assert.True(service.Sync.IsPersistantsyncRunning());
        }

        [Fact]
        public void TheFirstOpenBringsDownWhatTheServerHasAlready()
        {
            // The file seeded on the server before the service started must arrive through the
            // first full sync.
            Assert.Equal("there before", ServiceFixture.WaitFor(() => File.ReadAllText(Path.Combine(service.WorkspaceFolder, "before.txt")), 60));
        }

        [Fact]
        public void AFileDroppedIntoTheFolderReachesTheServerAndItsDeletionToo()
        {
            var local = Path.Combine(service.WorkspaceFolder, "up.txt");
            var remote = Path.Combine(service.ServerFolder, "up.txt");
            // Once the first sync has brought down what the server had, the folder is watched.
            FirstSyncDone();
            File.WriteAllText(local, "from the folder");

            // Reading a remote file that does not exist yet throws, and WaitFor retries that until
            // its 60 s limit.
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
            // Stopping first means the start is seen from a stopped state, and sync is left
            // running for the other tests.
            Assert.True(service.Sync.StopPersistantSync());
            Assert.False(service.Sync.IsPersistantsyncRunning());
            Assert.True(service.Sync.StartPersistantSync());
            Assert.True(service.Sync.IsPersistantsyncRunning());
        }
    

        /// <summary>
        /// Waits up to 90 s for the seeded before.txt to appear locally, which marks the first full
        /// sync as done.
        /// </summary>
        private void FirstSyncDone() =>
            ServiceFixture.WaitFor(() => File.Exists(Path.Combine(service.WorkspaceFolder, "before.txt")) ? "synced" : null, 90);

        /// <summary>
        /// Job 8: changes on both sides while sync was stopped are settled as ConflictHandler
        /// says: a file changed on both keeps the local edit, one added on both the server's.
        /// </summary>
        [Fact]
        public void ChangesOnBothSidesAreSettledAsTheConflictHandlerSays()
        {
            FirstSyncDone();
            var local = Path.Combine(service.WorkspaceFolder, "both.txt");
            var remote = Path.Combine(service.ServerFolder, "both.txt");
            File.WriteAllText(local, "v1");
            // Both copies must hold v1 before sync stops, so each later edit is a change on one
            // side against a common base.
            ServiceFixture.WaitFor(() => File.ReadAllText(remote) == "v1" ? "up" : null, 60);

            Assert.True(service.Sync.StopPersistantSync());
            File.WriteAllText(remote, "server edit");
            File.WriteAllText(Path.Combine(service.ServerFolder, "added.txt"), "server new");
            // Leaves a 1.5 s gap between the server's edits and the local ones.
            Thread.Sleep(1500);
            File.WriteAllText(local, "local edit");
            File.WriteAllText(Path.Combine(service.WorkspaceFolder, "added.txt"), "local new");
            Assert.True(service.Sync.StartPersistantSync());

            // The conflict is settled once the local edit has reached the server and the server's
            // added file has replaced the local one.
            ServiceFixture.WaitFor(() => File.ReadAllText(remote) == "local edit" ? "settled" : null, 90);
            ServiceFixture.WaitFor(() => File.ReadAllText(Path.Combine(service.WorkspaceFolder, "added.txt")) == "server new" ? "settled" : null, 90);
            Assert.Equal("local edit", File.ReadAllText(local));
            Assert.Equal("server new", File.ReadAllText(Path.Combine(service.ServerFolder, "added.txt")));
        }

        /// <summary>
        /// Jobs 9 and 11: a file locked on the server by another location fails and stays a
        /// problem while the lock holds; once the lock has expired the retry takes it up.
        /// </summary>
        [Fact]
        public void AFileLockedByAnotherLocationGoesUpOnlyOnceTheLockHasExpired()
        {
            FirstSyncDone();
            // The lock expires 20 s from now and is written in Unix seconds.
            var expiry = DateTimeOffset.UtcNow.AddSeconds(20).ToUnixTimeSeconds();
            // The lock file sits in the server root beside the workspace folders and names another
            // location as the holder of locked.txt.
            File.WriteAllText(Path.Combine(service.ServerFolder, "..", "locks.json"),
                "[{\"WorkspaceName\":\"" + ServiceFixture.Workspace + "\",\"Path\":\"locked.txt\",\"LocationID\":\"loc-B\",\"Expiry\":" + expiry + "}]");
            File.WriteAllText(Path.Combine(service.WorkspaceFolder, "locked.txt"), "waited");
            File.WriteAllText(Path.Combine(service.WorkspaceFolder, "free.txt"), "free");

            // free.txt was written in the same batch, so its arrival shows a sync ran while the
            // lock held, and locked.txt must still be missing.
            ServiceFixture.WaitFor(() => File.Exists(Path.Combine(service.ServerFolder, "free.txt")) ? "up" : null, 60);
            Assert.False(File.Exists(Path.Combine(service.ServerFolder, "locked.txt")));

            ServiceFixture.WaitFor(() => DateTimeOffset.UtcNow.ToUnixTimeSeconds() > expiry ? "expired" : null, 30);
            // A new local file starts another sync after the lock has expired, and that sync
            // should carry the locked file up.
            File.WriteAllText(Path.Combine(service.WorkspaceFolder, "nudge.txt"), "next sync");
            Assert.Equal("waited", ServiceFixture.WaitFor(() => File.ReadAllText(Path.Combine(service.ServerFolder, "locked.txt")), 90));
        }

        /// <summary>
        /// Job 10: a read-only grant made at the controller reaches the running service, which
        /// stores it for the workspace's path.
        /// </summary>
        [Fact]
        public void AGrantAtTheControllerReachesTheServicesPermissions()
        {
            FirstSyncDone();
            ControllerStore.Change(service.StorePath, s => Program.Grant(s, ServiceFixture.Email, ServiceFixture.Workspace, "docs", "Read", "User"));

            ServiceFixture.WaitFor(() =>
            {
                // Each probe opens the roaming database afresh and trims separators from stored
                // paths before it looks for docs with Read access.
                using (var uow = new ClientRoamingUnitOfWork(new SqliteInfo(service.RoamingDb)))
                    return uow.Permissions.GetAll().Any(p => p.Path.Trim('\\', '/') == "docs" && p.AccessType == "Read") ? "stored" : null;
            }, 60);
        }
    }
}
