/*
 * Exercises the client's roaming and local stores on SQLite files in a temp folder that each test
 * instance names on its own and Dispose deletes. Data is written through one unit of work and read
 * through another, or a fresh one, on the same file, so the checks see what reached the file. The
 * tests cover workspace, replica and account round trips, the highest permission per path,
 * recreating a deleted roaming file, and local settings, sync status and remember-me rows
 * surviving a reopen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DB.Client;
using DB.Client.Account.UnitOfWork;
using DB.Client.UoW;
using DB.Client.UoW.Local;
using DB.Client.Workspace.UnitOfWork;
using DB.Data.Connection;
using Xunit;

namespace SoldeLor.Tests.Data
{
    /// <summary>
    /// The roaming and local account/workspace stores on real SQLite files.
    /// </summary>
    public class ClientStoreTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "soldelor-client-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each access builds a new SqliteInfo, always for the same file path.
        /// </summary>
        private SqliteInfo Roaming => new SqliteInfo(Path.Combine(dir, "roaming.db"));
        private SqliteInfo Local => new SqliteInfo(Path.Combine(dir, "local.db"));

        public void Dispose()
        {
            // Directory.Delete on a missing folder throws DirectoryNotFoundException, an
            // IOException, so a test that made no file still ends cleanly.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        [Fact]
        public void Workspace_replica_and_account_are_stored_and_read_back()
        {
            var id = Guid.NewGuid();
            var trialEnd = new DateTime(2030, 1, 2, 3, 4, 5);
            using (var uow = new ClientRoamingWorkspaceUnitOfWork(Roaming))
            {
                var ws = uow.Workspaces.CreateWorkspace(id, "team", "Team");
                ws.LocalReplicaID = uow.LocalReplicas.CreateReplica(5, (int)VirtualDriveType.ExternalDrive).ID;
                uow.Complete();
            }
            // The account is written through the account unit of work, then read through the
            // combined roaming unit of work on the same file.
            using (var uow = new ClientRoamingAccountUnitOfWork(Roaming))
            {
                uow.Accounts.Add(new global::DB.Client.Entity.Account { ID = "acc", ServerUserName = "u1", Trial = true, TrialExpiryDate = trialEnd });
                uow.Complete();
            }

            using (var uow = new ClientRoamingUnitOfWork(Roaming))
            {
                var ws = uow.Workspaces.GetByName("team");
                Assert.Equal(id.ToString(), ws.ID);
                var replica = uow.LocalReplicas.GetByID(new Guid(ws.LocalReplicaID));
                Assert.Equal(5, replica.AutoSyncInterval);
                Assert.Equal(VirtualDriveType.ExternalDrive, replica.GetVirtualDriveType());
                var account = uow.Accounts.GetAccountByServerUserName("u1");
                Assert.True(account.Trial);
                // The value read back is passed through ToLocalTime before it is compared with the
                // local time that was written.
                Assert.Equal(trialEnd, account.TrialExpiryDate.Value.ToLocalTime());
            }
        }

        [Fact]
        public void Highest_permission_per_path_counts_only_the_given_accounts()
        {
            using (var uow = new ClientRoamingUnitOfWork(Roaming))
            {
                var ws = uow.Workspaces.CreateWorkspace(Guid.NewGuid(), "ws", "ws");
                // The given account's ID "ME" differs in case from the rows' "me", and one row's
                // workspace ID is upper-cased. The test expects those rows to match anyway, only
                // "a" to be returned, as ReadAndWrite (the higher of its two), and "b" of the
                // other account to be left out.
                var me = new global::DB.Client.Entity.Account { ID = "ME" };
                uow.Permissions.AddRange(new List<global::DB.Client.Entity.Permission>
                {
                    new global::DB.Client.Entity.Permission { Path = "a", AccountID = "me", WorkspaceID = ws.ID.ToUpper(), AccessType = "Read" },
                    new global::DB.Client.Entity.Permission { Path = "a", AccountID = "me", WorkspaceID = ws.ID, AccessType = "ReadAndWrite" },
                    new global::DB.Client.Entity.Permission { Path = "b", AccountID = "other", WorkspaceID = ws.ID, AccessType = "ReadAndWrite" },
                });
                uow.Complete();

                var highest = uow.Permissions.GetHighestPermissionsForWorkspaceAndAccounts(ws, new List<global::DB.Client.Entity.Account> { me });

                var only = Assert.Single(highest);
                Assert.Equal("a", only.Path);
                Assert.Equal("ReadAndWrite", only.AccessType);
            }
        }

        [Fact]
        public void A_fresh_roaming_file_answers_queries_on_its_tables()
        {
            using (var context = new global::DB.Client.Context.ClientRoamingContext(Roaming))
            {
                // A fresh file must answer a query on its Settings table with no rows.
                Assert.Empty(context.Settings.ToList());
            }
            // Deleted while the process runs: the next context creates it again.
            File.Delete(Roaming.FilePath);
            using (var context = new global::DB.Client.Context.ClientRoamingContext(Roaming))
            {
                Assert.Empty(context.Settings.ToList());
            }
        }

        [Fact]
        public void Local_settings_and_sync_status_survive_reopening()
        {
            var wsId = Guid.NewGuid().ToString();
            using (var uow = new ClientLocalUnitOfWork(Local))
            {
                // GetOrUpdateSettingByName returns the default "5" when the setting is absent.
                // After UpdateSettingByName sets "7", the reopened store returns "7", not the
                // default, and holds one setting row.
                Assert.Equal("5", uow.LocalSettings.GetOrUpdateSettingByName("Interval", "5"));
                uow.LocalSettings.UpdateSettingByName("Interval", "7");
                var ws = new global::DB.Client.Entity.Local.Workspace { ID = wsId };
                ws.SetFullSyncStatus(FullSyncStatus.ClientIndexed);
                uow.Workspaces.Add(ws);
                // The remember-me row must be found again after the reopen, by its ID.
                uow.Accounts.CreateAccount(Guid.Empty).RememberMe = true;
                uow.Complete();
            }
            using (var uow = new ClientLocalUnitOfWork(Local))
            {
                Assert.Equal("7", uow.LocalSettings.GetOrUpdateSettingByName("Interval", "5"));
                Assert.Single(uow.LocalSettings.GetAll());
                Assert.Equal(FullSyncStatus.ClientIndexed, uow.Workspaces.Get(wsId).GetFullSyncStatus());
                Assert.Equal(Guid.Empty.ToString(), Assert.Single(uow.Accounts.GetAccountsWithRememberMe()).ID);
            }
        }
    }
}
