/*
 * The tests run the client's account code against a controller server that a shared fixture holds.
 * Each test creates a fresh account on the controller, with matching roaming and local rows on
 * this machine, and logs on through ClientAccounts. It then checks what the permission tree, the
 * stores or the AccountsChanged event hold. Controller state is edited through the fixture between
 * steps, so the client sees a change only at its next logon, poll or permission fetch. Every
 * account gets a new GUID, and the queries filter by it, so rows left by other tests in the same
 * stores do not affect the assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccessControl;
using AccessControl.Client;
using AccessControl.Client.Path;
using API.Client;
using API.Client.Polling;
using API.Client.Providers;
using Client.Accounts;
using Client.Accounts.Events;
using Client.Accounts.Providers;
using Client.Logon;
using DB.Client.Account.UnitOfWork;
using DB.Client.UoW;
using Encryption;
using IO.filesystem.windows;
using IO.filesystem.windows.Filters;
using IO.filesystem.windows.Path;
using Logging;
using SoldeLor.Stubs.Controller;
using Utils;
using Xunit;

namespace SoldeLor.Tests.Api
{
    /// <summary>
    /// The "Controller" collection keeps these tests from running in parallel with other tests of
    /// that collection. IClassFixture gives all tests of the class one ControllerFixture.
    /// </summary>
    [Collection("Controller")]
    public class AccountFlowTests : IClassFixture<ControllerFixture>
    {
        private readonly ControllerFixture controller;
        private readonly ILog log = LogManager.GetClassLogger(typeof(AccountFlowTests));
        private readonly WindowsRelativePathFactory paths = new WindowsRelativePathFactory();

        public AccountFlowTests(ControllerFixture controller)
        {
            this.controller = controller;
            // xUnit builds a new instance for every test, so the process-wide PermissionManager is
            // initialized with this path factory before each test. The tests then build the paths
            // they query with the same factory.
            PermissionManager.Instance.Initialize(paths);
        }

        /// <summary>
        /// The poller asks for the logged-on accounts, as the service's provider does.
        /// </summary>
        private class LoggedOnAccounts : IAccountInfoProvider
        {
            private readonly IClientAccounts accounts;
            public LoggedOnAccounts(IClientAccounts accounts) { this.accounts = accounts; }
            /// <summary>
            /// No logged-off accounts are ever reported, so a poll asks only about accounts logged
            /// on in the wrapped ClientAccounts.
            /// </summary>
            public IEnumerable<AccountInfo> GetLoggedOffAccountInfos() => new AccountInfo[0];
            /// <summary>
            /// Each logged-on account is passed with its email and its current token.
            /// </summary>
            public IEnumerable<AccountInfo> GetLoggedOnAccountInfos() =>
                accounts.GetLoggedOnAccounts().Select(a => new AccountInfo { Email = a.Email, Token = a.Token, IsLoggedOn = true });
        }

        /// <summary>
        /// An account known to the controller and to this machine (roaming record, remembered
        /// password), with one workspace.
        /// </summary>
        private (Guid id, string email, string workspace) KnownAccount(string savedPassword)
        {
            // The GUID's 32-character N form makes the email unique, and its first eight hex
            // characters, after a fixed prefix, give both the server user name and the workspace
            // name.
            var id = Guid.NewGuid();
            var email = $"ann.{id:N}@example.com";
            var user = "ann" + id.ToString("N").Substring(0, 8);
            var workspace = "ws" + id.ToString("N").Substring(0, 8);
            // The controller gets the account with password "secret", then a workspace that names
            // the account's email, then a Read grant on "docs" for that account.
            controller.Change(s => Program.AddAccount(s, email, "secret", user));
            controller.Change(s => Program.AddWorkspace(s, workspace, "Work", email, "http://127.0.0.1:1/"));
            controller.Change(s => Program.Grant(s, email, workspace, "docs", "Read", "User"));

            // The roaming store gets the account under the same GUID and a workspace with the
            // controller's name. The workspace row's ID is a separate new GUID.
            using (var uow = new ClientRoamingUnitOfWork())
            {
                uow.Accounts.Add(new global::DB.Client.Entity.Account { ID = id.ToString(), Email = email, ServerUserName = user, SamlType = "None", AuthMethod = "Password" });
                uow.Workspaces.Add(new global::DB.Client.Entity.Workspace { ID = Guid.NewGuid().ToString(), Name = workspace, Label = "Work" });
                uow.Complete();
            }
            // The saved password may differ from the controller's "secret". This is how the first
            // test makes its first logon fail.
            SavePassword(id, savedPassword);
            return (id, email, workspace);
        }

        /// <summary>
        /// Reuses the local account row when one exists and creates it otherwise. The password is
        /// stored encrypted with the OS credential, and RememberMe is set so that
        /// GetRememberMeLocalAccounts returns the account.
        /// </summary>
        private static void SavePassword(Guid id, string password)
        {
            using (var uow = new ClientLocalAccountUnitOfWork())
            {
                var local = uow.Accounts.Get(id.ToString()) ?? uow.Accounts.CreateAccount(id);
                local.PwdEnc = Crypter.encryptWithOSCredential(password);
                local.RememberMe = true;
                uow.Complete();
            }
        }

        /// <summary>
        /// Each call makes its own ClientApi and ApiPoller. The poller is handed back so that a
        /// test can poll with the same ClientAccounts it logged on with.
        /// </summary>
        private ClientAccounts NewAccounts(out ApiPoller poller)
        {
            var api = new ClientApi(Guid.NewGuid(), "1.0", OSPlatform.Linux, "soldelor");
            poller = new ApiPoller(api, 60, Guid.NewGuid(), "1.0");
            return new ClientAccounts(log, api, poller, new LogonController(log));
        }

        [Fact]
        public void LogonFeedsPermissionsAndANoticeChangesTheAccount()
        {
            var (id, email, workspace) = KnownAccount("wrong");
            var accounts = NewAccounts(out var poller);

            // With the wrong saved password, the single logon result is not logged on, and the
            // account is missing from GetLoggedOnAccounts.
            var refused = accounts.Logon(accounts.GetRememberMeLocalAccounts().Where(a => a.ID == id)).ToList();
            Assert.False(refused.Single().IsLoggedOn);
            Assert.DoesNotContain(accounts.GetLoggedOnAccounts(), a => a.ID == id);

            // Once the right password is saved, the same remember-me row logs on. ToList
            // enumerates the whole result.
            SavePassword(id, "secret");
            accounts.Logon(accounts.GetRememberMeLocalAccounts().Where(a => a.ID == id)).ToList();
            var account = accounts.GetAccountById(id);
            Assert.True(account.IsLoggedOn);

            var api = new ClientApi(Guid.NewGuid(), "1.0", OSPlatform.Linux, "soldelor");
            // Permissions fetched with the account's token are fed to the shared
            // PermissionManager. The tree then answers ReadAndWrite outside "docs" and Read inside
            // it, and two rows are stored for the account: the root and "docs".
            PermissionManager.Instance.UpdatePermissions(workspace, new ClientAccountIDProvider(accounts), id,
                api.GetPermissions(account.Token, email, workspace));

            Assert.True(PermissionManager.Instance.TryGetPermissionUpdater(workspace, out IPathPermissionUpdater updater));
            Assert.Equal(AccessType.ReadAndWrite, updater.PathPermissionInstance.HighestAccessType(paths.Create("other/a.txt")));
            Assert.Equal(AccessType.Read, updater.PathPermissionInstance.HighestAccessType(paths.Create("docs/a.txt")));
            using (var uow = new ClientRoamingUnitOfWork())
                Assert.Equal(2, uow.Permissions.Find(p => p.AccountID == id.ToString()).Count());

            // The handler keeps only the latest AccountsChanged args.
            AccountsChangedEventArgs changed = null;
            accounts.AccountsChanged += (s, e) => changed = e;
            // A trial-start notice is queued on the controller, and one poll delivers it. The
            // account must be the only one reported changed, and its roaming row must have Trial
            // set and the expiry date the test expects.
            controller.Change(s => Program.Notice(s, email, "StartAccountTrial", new[] { "TrialExpiryDstamp=1900000000" }));
            poller.Initialize(new LoggedOnAccounts(accounts)).Poll();

            Assert.Equal(id, changed.Changed.Single().ID);
            using (var uow = new ClientRoamingAccountUnitOfWork())
            {
                var stored = uow.Accounts.Get(id.ToString());
                Assert.True(stored.Trial);
                Assert.Equal(new DateTime(2030, 3, 17), stored.TrialExpiryDate.Value.Date);
            }
        }

        /// <summary>
        /// A permission the controller no longer gives is dropped from the tree and the DB, while
        /// the others stay with their stored rows.
        /// </summary>
        [Fact]
        public void ARevokedPermissionIsRemoved()
        {
            var (id, email, workspace) = KnownAccount("secret");
            var accounts = NewAccounts(out _);
            accounts.Logon(accounts.GetRememberMeLocalAccounts().Where(a => a.ID == id)).ToList();
            var token = accounts.GetAccountById(id).Token;
            var api = new ClientApi(Guid.NewGuid(), "1.0", OSPlatform.Linux, "soldelor");
            var ids = new ClientAccountIDProvider(accounts);
            PermissionManager.Instance.UpdatePermissions(workspace, ids, id, api.GetPermissions(token, email, workspace));

            // After the "docs" grant is dropped on the controller, a second fetch makes
            // UpdatePermissions report "docs" as removed. "docs/a.txt" then falls back to the
            // ReadAndWrite of the root, and only the root row, path "", stays stored.
            controller.Change(s => s.Permissions.RemoveAll(p => p.Email == email && p.Path == "docs"));
            var result = PermissionManager.Instance.UpdatePermissions(workspace, ids, id, api.GetPermissions(token, email, workspace));

            Assert.Equal("docs", result.Removed.Single().Path.Key);
            PermissionManager.Instance.TryGetPermissionUpdater(workspace, out IPathPermissionUpdater updater);
            Assert.Equal(AccessType.ReadAndWrite, updater.PathPermissionInstance.HighestAccessType(paths.Create("docs/a.txt")));
            using (var uow = new ClientRoamingUnitOfWork())
                Assert.Equal("", uow.Permissions.Find(p => p.AccountID == id.ToString()).Single().Path);
        }
    
        /// <summary>
        /// The certificate GetAccountInfo brings is stored in the form the next logon opens, so
        /// that logon derives the account's data key.
        /// </summary>
        [Fact]
        public void UpdatedCertificateOpensAtTheNextLogon()
        {
            var (id, _, _) = KnownAccount("secret");
            var accounts = NewAccounts(out _);
            accounts.Logon(accounts.GetRememberMeLocalAccounts().Where(a => a.ID == id)).ToList();
            // After the first logon the account has an empty CryptKey.
            Assert.Equal("", accounts.GetAccountById(id).CryptKey);

            // UpdateAccount fetches the account info and stores its certificate. The next logon
            // from the remember-me rows must then yield a non-empty key.
            accounts.UpdateAccount(id);
            var again = accounts.Logon(accounts.GetRememberMeLocalAccounts().Where(a => a.ID == id)).Single();

            Assert.NotEqual("", again.CryptKey);
            // A later logon of the accounts in memory keeps that key.
            Assert.Equal(again.CryptKey, accounts.Logon().Single().CryptKey);
        }

        /// <summary>
        /// Job 10: the permissions reach the filesystem filter, read-only where the logged-on
        /// account may only read.
        /// </summary>
        [Fact]
        public void PermissionsReachTheFilesystemFilter()
        {
            var (id, email, workspace) = KnownAccount("secret");
            var accounts = NewAccounts(out _);
            accounts.Logon(accounts.GetRememberMeLocalAccounts().Where(a => a.ID == id)).ToList();
            var ids = new ClientAccountIDProvider(accounts);
            var folder = new WindowsPathFactory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), workspace));
            WindowsFilesystem.Initialize();
            // The workspace's updater is created and its access filter is activated on a folder
            // named after the workspace in the temp directory. WindowsFilesystem.Initialize runs
            // first.
            PermissionManager.Instance.CreatePermissionUpdaterIfNotExists(workspace, ids, 2)
                .ActivateAccessFilter(folder, new WindowsFilesystem(), null);

            var api = new ClientApi(Guid.NewGuid(), "1.0", OSPlatform.Linux, "soldelor");
            // The permissions are applied after the filter is active. The filter must then report
            // "docs" as read-only and the workspace root as writable.
            PermissionManager.Instance.UpdatePermissions(workspace, ids, id, api.GetPermissions(accounts.GetAccountById(id).Token, email, workspace));

            Assert.True(CallbackfilterWrapper.Instance.IsReadOnly(folder.CreateFromRelativePath("docs")));
            Assert.False(CallbackfilterWrapper.Instance.IsReadOnly(folder.CreateFromRelativePath("")));
        }

        /// <summary>
        /// Two asynchronous sends on one request overlap: each response is delivered once.
        /// </summary>
        [Fact]
        public void OverlappingAsyncSendsDeliverEachResponseOnce()
        {
            var (_, email, _) = KnownAccount("secret");
            var request = new global::API.ApiRequest<global::API.Response.Logon>();
            var statuses = new System.Collections.Concurrent.BlockingCollection<global::API.Status>();
            // Each completion adds its status to the blocking collection, so the test can count
            // the responses.
            request.requestComplete += r => statuses.Add(r.Status);

            request.SendAsync(new global::API.Request.Logon(email, "secret"));
            request.SendAsync(new global::API.Request.Logon(email, "wrong"));

            // Each TryTake waits up to 30000 ms. Both must arrive, one must be Success, and the
            // two must differ, so neither response may be lost or delivered twice in place of the
            // other.
            var received = new[] { statuses.TryTake(out var first, 30000), statuses.TryTake(out var second, 30000) };
            Assert.Equal(new[] { true, true }, received);
            Assert.Contains(global::API.Status.Success, new[] { first, second });
            Assert.NotEqual(first, second);
        }

        /// <summary>
        /// A password changed elsewhere: the saved one no longer logs on, so the account ends
        /// logged off, its saved password is cleared and the notice's certificate is kept in the
        /// form a later logon opens. The next start does not log it on with the empty password.
        /// </summary>
        [Fact]
        public void APasswordChangedElsewhereLogsTheAccountOff()
        {
            var (id, email, _) = KnownAccount("secret");
            var accounts = NewAccounts(out var poller);
            accounts.Logon(accounts.GetRememberMeLocalAccounts().Where(a => a.ID == id)).ToList();

            // The controller's account now has the password "changed", so the saved "secret" no
            // longer matches.
            controller.Change(s => Program.AddAccount(s, email, "changed", null));
            poller.Initialize(new LoggedOnAccounts(accounts)).Poll();

            // After the poll the account is logged off and its local password is empty. Its
            // roaming certificate, decrypted with the OS credential, must equal the controller's
            // SSLTunnelCert, read back through the fixture.
            Assert.False(accounts.GetAccountById(id).IsLoggedOn);
            using (var uow = new ClientLocalAccountUnitOfWork())
                Assert.Equal("", uow.Accounts.Get(id.ToString()).PwdEnc);
            using (var uow = new ClientRoamingAccountUnitOfWork())
                Assert.Equal(controller.Change(s => s.FindAccount(email).SSLTunnelCert),
                             Crypter.decryptWithOSCredential(uow.Accounts.Get(id.ToString()).ClientCertificate));
            // A logon of the remember-me rows now returns nothing, so the cleared password is not
            // used.
            Assert.Empty(accounts.Logon(accounts.GetRememberMeLocalAccounts().Where(a => a.ID == id)).ToList());
        }
    }
}
