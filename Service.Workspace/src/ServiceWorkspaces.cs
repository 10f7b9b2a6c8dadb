/*
 * Keeps folder-sync workspaces open only while at least one account with an accepted ACL on them
 * is logged on. OpenAvailableFolderSyncWorkspaces runs on a thread-pool task and walks every
 * folder-sync workspace. For a workspace with a logged-on accepted account, it attaches a vault
 * from CreateVaultForWorkspace when one is missing and starts Open. A workspace without such an
 * account is cancelled and closed. Workspace creation and deletion events rerun this pass and
 * block until it ends; the user-list and update handlers only delegate to the base. Vault creation
 * sets up per-workspace named logs and hands them to the vault factory.
 */
using API.Client.Polling;
using API.Response.Pipe;
using API.Workspace;
using Client.Accounts;
using Client.Logon;
using Client.Settings;
using Client.Vault.Service;
using Client.Workspace;
using Client.Workspace.Acl;
using Client.Workspace.Factory;
using Connection.Workspace.Manager;
using DB;
using DB.Client;
using IO.Path;
using Logging;
using Logging.Targets;
using SoldeLor.Cancellation;
using System;
using System.Linq;
using System.Threading.Tasks;
using Vault;
using Workspace;
using Workspace.Factory;

namespace Service.Workspace
{
    /// <summary>
    /// Adds the folder-sync open pass to the client workspace collection contract.
    /// </summary>
    public interface IServiceWorkspaces<WorkspaceType, VaultType> : 
        IClientWorkspaces<WorkspaceType, VaultType>
        where WorkspaceType : class, IServiceWorkspace<VaultType>
        where VaultType : class, IServiceVault
    {
        Task OpenAvailableFolderSyncWorkspaces();
    }

    public class ServiceWorkspaces<WorkspaceType, VaultType> :
        ClientWorkspaces<WorkspaceType, VaultType>,
        IServiceWorkspaces<WorkspaceType, VaultType>
        where WorkspaceType : class, IServiceWorkspace<VaultType>
        where VaultType : class, IServiceVault
    {
        /// <summary>
        /// Used only when a folder-sync workspace has no vault yet.
        /// </summary>
        private IVaultFactory<VaultType> vaultFactory;
        /// <summary>
        /// The same accounts object that is handed to the base constructor, kept here for account
        /// lookups by ID.
        /// </summary>
        IClientAccounts clientAccounts;

        /// <summary>
        /// Recorded as the source of the cancellation when a workspace is closed for lack of
        /// logged-on users.
        /// </summary>
        const string CALLER = "ServiceWorkspaces";

        public ServiceWorkspaces(
            IAcls acls,
            ISettings settings, 
            ILog applicationLog, 
            IClientAccounts accounts, 
            IWorkspaceApi workspaceApi,
            IVaultFactory<VaultType> vaultFactory,
            LogonController logonController,
            IApiWorkspacePoller workspaceApiEvents,
            IWorkspaceConnectionManager workspaceConnectionManager,
            IWorkspaceFactory<WorkspaceType, VaultType, IClientWorkspaceCreateDescriptor> factory) : 
                base(acls, settings, applicationLog, accounts, workspaceApi, logonController, workspaceApiEvents, workspaceConnectionManager, factory)
        {
            this.vaultFactory = vaultFactory;
            this.clientAccounts = accounts;
        }

        public async Task OpenAvailableFolderSyncWorkspaces()
        {
            // The loop body is synchronous and catches its own exceptions, so the returned task
            // does not fault from errors inside the loop.
            await Task.Run(() => 
            {
                try
                {
                    // Materialized before the loop, so the loop runs over a fixed snapshot of
                    // workspaces.
                    var workspaces = GetFolderSyncWorkspaces().ToList();
                    foreach (var workspace in workspaces)
                    {
                        // Pending or other non-accepted ACLs never keep a workspace open.
                        var workspaceAcls = acls.GetByWorkspaceAndStatus(workspace.ID, AclState.Accepted).ToList();
                        bool opened = false;
                        // The loop does not stop at the first match, so each logged-on accepted
                        // account reaches the open branch.
                        foreach (var acl in workspaceAcls)
                        {
                            var account = clientAccounts.GetAccountById(acl.AccountID);
                            if (account != null)
                            {
                                if (account.IsLoggedOn)
                                {
                                    if (!workspace.HasVault) 
                                    {
                                        VaultType vault;
                                        // When vault creation fails, the workspace is not opened,
                                        // yet it still counts as opened and is not closed below.
                                        if(CreateVaultForWorkspace(workspace, out vault))
                                        {
                                            workspace.SetVault(vault);
                                            // Open returns a task that is not awaited; its
                                            // failure is logged when it ends, and the next
                                            // pass opens the workspace again.
                                            workspace.Open().ContinueWith(t => applicationLog.Error("Opening " + workspace + " failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                                        }
                                    }
                                    else
                                    {
                                        workspace.Open().ContinueWith(t => applicationLog.Error("Opening " + workspace + " failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                                    }
                                    opened = true;
                                }
                            }
                        }
                        // Cancel runs before Close, so work still in progress is told why before
                        // the workspace shuts down.
                        if(!opened)
                        {
                            workspace.Cancel(new CancellationInfo(CALLER, "No logged on users"));
                            workspace.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    // One exception stops the pass, and workspaces after the failing one are left
                    // untouched until the next pass.
                    applicationLog.Error("Creating vaults for folder sync workspaces failed", e);
                }
            });
        }

        /// <summary>
        /// Adds nothing; user-list changes do not trigger an open pass here.
        /// </summary>
        protected override void OnUpdateUserList(object sender, PipeMessageEventArgs<UpdateUserList> args)
        {
            base.OnUpdateUserList(sender, args);
        }

        protected override void OnWorkspaceCreated(object sender, PipeMessageEventArgs<NewWorkspace> args)
        {
            base.OnWorkspaceCreated(sender, args);

            try
            {
                // Blocks the event handler until the pass ends; Wait rethrows any fault wrapped in
                // an AggregateException, which is logged here.
                OpenAvailableFolderSyncWorkspaces().Wait();
            }
            catch (Exception e)
            {
                applicationLog.Error("Failed to Open available folder sync workspaces", e);
            }
        }

        protected override void OnWorkspaceDeleted(object sender, PipeMessageEventArgs<DeleteLocalWorkspace> args)
        {
            base.OnWorkspaceDeleted(sender, args);

            try
            {
                // Reruns after the base has handled the deletion, so the pass sees the collection
                // as it stands after the removal.
                OpenAvailableFolderSyncWorkspaces().Wait();
            }
            catch (Exception e)
            {
                applicationLog.Error("Failed to Open available folder sync workspaces", e);
            }
        }

        /// <summary>
        /// Workspace updates are left to the base and do not rerun the open pass.
        /// </summary>
        protected override void OnWorkspaceUpdated(object sender, PipeMessageEventArgs<UpdateWorkspace> args)
        {
            base.OnWorkspaceUpdated(sender, args);
        }

        /// <summary>
        /// Sets up the four per-workspace text logs, then builds the vault; returns false with a
        /// null vault if anything throws, and logs the exception.
        /// </summary>
        private bool CreateVaultForWorkspace(WorkspaceType workspace, out VaultType vault)
        {
            // Ensures the out value is null on every failure path.
            vault = default(VaultType);
            try
            {
                applicationLog.Debug("Creat vault Name:" + workspace.Name + " Label:" + workspace.Label);

                // For a workspace named Docs, the sync log goes to LogDirectory\Docs\ with the
                // base name synclog.Docs; the three logs below follow the same pattern.
                LogManager.NamedFactory
                    .CreateDedicatedNamedTextLog(
                        LogTargets.SyncLog(workspace.Name), settings.LogDirectory + "\\" + workspace.Name + "\\", "synclog." + workspace.Name)
                        .Activate();

                LogManager.NamedFactory
                    .CreateDedicatedNamedTextLog(
                        LogTargets.IndexLog(workspace.Name), settings.LogDirectory + "\\" + workspace.Name + "\\", "indexlog." + workspace.Name)
                        .Activate();

                LogManager.NamedFactory
                    .CreateDedicatedNamedTextLog(
                        LogTargets.FilesystemLog(workspace.Name), settings.LogDirectory + "\\" + workspace.Name + "\\", "filesystemlog." + workspace.Name)
                        .Activate();

                LogManager.NamedFactory
                    .CreateDedicatedNamedTextLog(
                        LogTargets.ProblemLog(workspace.Name), settings.LogDirectory + "\\" + workspace.Name + "\\", "problemlog." + workspace.Name)
                        .Activate();

                // The vault gets the four workspace loggers plus the shared application log.
                var vaultLogs =
                    LogManager
                        .GetNamedLoggers(
                            LogTargets.SyncLog(workspace.Name),
                            LogTargets.IndexLog(workspace.Name),
                            LogTargets.ProblemLog(workspace.Name),
                            LogTargets.FilesystemLog(workspace.Name),
                            LogTargets.ApplicationLog);

                var vaultDescriptor = new VaultDescriptor()
                {
                    Label = workspace.Label,
                    Name = workspace.Name,
                    Logs = vaultLogs
                };

                //Create vault
                vault = vaultFactory.Create(vaultDescriptor);
                // Reached only after the factory returns; a factory exception leads to false with
                // vault still null.
                return true;
            }
            catch (Exception e)
            {
                applicationLog.Error("Creating vault " + workspace.Name + " for folder synced workspaces failed", e);
                return false;
            }
        }
    }
}
