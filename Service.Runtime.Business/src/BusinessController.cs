/*
 * Runs the service's business work once it is resolved from the business container. StartAsync
 * loads accounts, ACLs and workspaces from the database, logs on the remembered accounts and hooks
 * message handling onto workspace connections. It then starts the API poller and opens the sync
 * workspaces, checking for cancellation between steps. Cancellation comes both from the base class
 * and from the token AppController passes in; DoCancel cancels the syncer and workspaces and stops
 * the poller. The static Exit event fires when no account is logged on or no server workspace is
 * found.
 */
using Connection.Events;
using Connection.Workspace.Manager;
using API.Client.Polling;
using API.Response.Pipe;
using Client.Accounts;
using Client.Accounts.Events;
using Client.Logon;
using Client.Settings;
using Client.Vault.Service;
using Client.Workspace.Acl;
using Connection;
using Connection.Workspace;
using IO.filesystem;
using Logging;
using Logging.Targets;
using Messaging;
using Messaging.Client;
using Messaging.Request;
using Service.Runtime.Business.Providers;
using Service.Workspace;
using SoldeLor.Cancellation;
using SoldeLor.Syncing.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Service.Runtime.Business
{
    internal class BusinessController : CancellableByToken, ITokenCancelled
    {
        #region Constants

        private const string CALLER = "BusinessController";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Static, so one handler hears every instance; AppController subscribes to it in its
        /// constructor.
        /// </summary>
        public static event EventHandler Exit;

        private readonly IAcls acls;
        private readonly ILog applicationLog;
        private readonly IFilesystem filesystem;
        private readonly IApiPoller poller;
        private readonly ISettings settings;
        private readonly IClientAccounts accounts;
        private readonly IServiceWorkspaces<IServiceWorkspace<IServiceVault>, IServiceVault> workspaces;
        private readonly ILogonController logonController;
        private readonly IWorkspaceConnectionManager workspaceConnectionManager;
        private readonly IServiceSyncer serviceSyncer;
        /// <summary>
        /// Stays None until SetToken runs, so until then ThrowWhenCancelled checks only the base
        /// class's own state.
        /// </summary>
        private CancellationToken foreignCancellationToken = CancellationToken.None;

        #endregion Fields

        #region Constructors

        public BusinessController(
            IAcls acls,
            IApiPoller poller,
            ISettings settings,
            IFilesystem filesystem,
            IClientAccounts accounts,
            IServiceSyncer serviceSyncer,
            IServiceWorkspaces<IServiceWorkspace<IServiceVault>, IServiceVault> workspaces,
            ILogonController logonController,
            IWorkspaceConnectionManager workspaceConnectionManager)
        {
            this.acls = acls;
            this.poller = poller;
            this.accounts = accounts;
            this.settings = settings;
            this.filesystem = filesystem;
            this.workspaces = workspaces;
            this.serviceSyncer = serviceSyncer;
            this.logonController = logonController;
            this.workspaceConnectionManager = workspaceConnectionManager;
            applicationLog = LogManager.GetNamedLogger(LogTargets.ApplicationLog);

            // Removed only when no account is left logged on, just before Exit is raised.
            accounts.AccountsChanged += OnAccountsAccountsChanged;
        }

        #endregion Constructors

        #region Methods

        private void LoadObjectsFromDataBase()
        {
            applicationLog.Info("Sart loading Accounts from DB");
            accounts.Load();
            applicationLog.Info("Accounts loaded from DB");
            applicationLog.Info("Sart loading Acls from DB");
            acls.Load();
            applicationLog.Info("Acls loaded from DB");
            applicationLog.Info("Sart loading Worksoaces from DB");
            workspaces.Load();
            applicationLog.Info("Acls Worksoaces from DB");
        }

        /// <summary>
        /// Steps run in order: objects must be loaded before logon, and logon must finish before
        /// the logged-on check can decide on exit. The exit check does not stop the remaining
        /// steps; a cancellation (stop) does, between steps.
        /// </summary>
        public async Task StartAsync(CancellationToken token)
        {
            SetToken(token);
            applicationLog.Info("Start service async");
            LoadObjectsFromDataBase();
            ThrowWhenCancelled();
            LogonAllRememberMeAccounts();
            InvokeExitIfNoAccountIsLoggedOn();
            OpenConnection();
            ThrowWhenCancelled();
            StartMessagePoller();
            await RunSynchronizer();
        }

        private void InvokeExitIfNoAccountIsLoggedOn()
        {
            // The handler is removed before Exit is raised, so later account changes cannot raise
            // Exit a second time.
            if (accounts.GetLoggedOnAccounts().Count == 0)
            {
                accounts.AccountsChanged -= OnAccountsAccountsChanged;
                Exit?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Only subscribes to the manager's Connected and Disconnected events; no connect call is
        /// made here.
        /// </summary>
        private void OpenConnection()
        {
            try
            {
                applicationLog.Debug("Connect to  " + settings.HostName + " ");
                workspaceConnectionManager.Connected += OnWorkspaceConnectionManager_Connected;
                workspaceConnectionManager.Disconnected += OnWorkspaceConnectionManager_Disconnected;
            }
            catch (Exception ex)
            {
                applicationLog.Debug("Failed to connect tot " + settings.HostName + " ", ex);
            }
        }

        private void StartMessagePoller()
        {
            _ = poller.Initialize(new ServiceAccountInfoProvider(accounts));
            // Removing before adding keeps the handler subscribed once, even if this runs again on
            // the same poller.
            poller.SettingsUpdated -= UpdateSettings;
            poller.SettingsUpdated += UpdateSettings;
            poller.Start();
        }

        private void LogonAllRememberMeAccounts()
        {
            applicationLog.Info("Get local accounts");
            // The accounts object must also implement ILocalAccountController, or this cast throws
            // InvalidCastException.
            List<LocalAccount> localAccounts = ((ILocalAccountController)accounts).GetRememberMeLocalAccounts();
            applicationLog.Info($"{localAccounts.Count} local account(s) found");
            // ToList forces the sequence to be enumerated, so the logon work runs now even if
            // Logon yields lazily.
            _ = accounts.Logon(localAccounts).ToList();
        }

        private void OnWorkspaceConnectionManager_Connected(object sender, ConnectedEventArgs e)
        {
            // Remove then add, so a connection reported as connected twice still gets one handler.
            e.Connection.MessageReceived -= PersistentConnection_MessageReceived;
            e.Connection.MessageReceived += PersistentConnection_MessageReceived;
        }

        private void OnWorkspaceConnectionManager_Disconnected(object sender, DisconnectedEventArgs e)
        {
            e.Connection.MessageReceived -= PersistentConnection_MessageReceived;
        }

        /// <summary>
        /// Each request received on a workspace connection goes to MessageHandler along with the
        /// client it came from.
        /// </summary>
        private void PersistentConnection_MessageReceived(ISyncClient pClient, IRequestMessage pMessage)
        {
            MessageHandler.Handle(pClient, pMessage);
        }

        public void Stop()
        {
            try
            {
                // Cancelling first runs DoCancel on the syncer, workspaces and poller before each
                // is closed or stopped directly.
                Cancel(new CancellationInfo(CALLER, "stop"));
                poller.SettingsUpdated -= UpdateSettings;
                workspaces.CloseAll();
                serviceSyncer?.Stop();
                poller.Stop();
            }
            catch (Exception ex)
            {
                // Any failure is logged as fatal and cancellation is tried again, then the failure
                // is wrapped in StopException.
                applicationLog.Fatal("Service stoped unexpectedly", ex);
                Cancel(new CancellationInfo(CALLER, " Retry cancel after stop"));

                throw new StopException("Creating ServiceSyncer failed", ex);
            }
        }

        /// <summary>
        /// Each key/value pair from the poller becomes a Setting and is applied. Failures are only
        /// logged, so an update never throws back into the poller's event.
        /// </summary>
        private void UpdateSettings(object sender, PipeMessageEventArgs<UpdateSettings> e)
        {
            try
            {
                IEnumerable<Setting> settingsUpdate = e.PipeMessage.Settings.Select(kv => new Setting(kv.Key, kv.Value));
                settings.ApplyClientSettings(settingsUpdate);
            }
            catch (Exception ex)
            {
                applicationLog.Error("Failed to save setting updates", ex);
            }
        }

        /// <summary>
        /// Retries logon whenever accounts change. With zero logged on it unsubscribes and raises
        /// Exit.
        /// </summary>
        private void OnAccountsAccountsChanged(object sender, AccountsChangedEventArgs e)
        {
            // If the sender is not an IClientAccounts, the null check makes the count comparison
            // false, so nothing is logged on and Exit is not raised.
            _ = (sender as IClientAccounts)?.Logon().ToList();
            if ((sender as IClientAccounts)?.GetLoggedOnAccounts().Count == 0)
            {
                accounts.AccountsChanged -= OnAccountsAccountsChanged;
                Exit?.Invoke(this, new EventArgs());
            }
        }

        private async Task RunSynchronizer()
        {
            try
            {
                // Result blocks this thread until retrieval ends; a failure there arrives as an
                // AggregateException and is wrapped below.
                IEnumerable<IServiceWorkspace<IServiceVault>> workspaceList = workspaces.RetrieveAllLoggedOnServerWorkspaces().Result;
                ThrowWhenCancelled();
                // An empty list raises Exit, but the method still goes on to open the folder sync
                // workspaces and poll.
                if (workspaceList.Count() == 0)
                {
                    Exit?.Invoke(this, new EventArgs());
                }

                await workspaces.OpenAvailableFolderSyncWorkspaces();
                workspaces.CheckAllLoggedOnAccountsForPermissions();
                poller.Poll();
            }
            catch (Exception ex)
            {
                applicationLog.Error("Unexpected exception opening all vaults");
                throw new StartException("Unexpected exception opening all vaults", ex);
            }
        }

        public void SetToken(CancellationToken token)
        {
            foreignCancellationToken = token;
        }

        /// <summary>
        /// Checks the base class's own cancellation and then the outside token. If either has
        /// fired, it starts a full Cancel on a pool thread so the parts get cancelled, and rethrows
        /// without waiting for it.
        /// </summary>
        public override void ThrowWhenCancelled()
        {
            try
            {
                base.ThrowWhenCancelled();
                foreignCancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception)
            {
                _ = Task.Run(() => { Cancel(new CancellationInfo(CALLER, "Cancellation required")); });
                throw;
            }
        }

        /// <summary>
        /// Cancels the syncer and the workspaces, then stops the poller. Confirm sits in finally so
        /// the cancel is confirmed even when one of these steps throws.
        /// </summary>
        protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
        {
            try
            {
                serviceSyncer.Cancel(info);
                workspaces.Cancel(info);
                poller.Stop();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                confirmCancel.Confirm();
            }
        }

        #endregion Methods
    }
}
