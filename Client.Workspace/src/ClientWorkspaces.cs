/*
 * Holds this client's workspaces in a dictionary keyed by name and keeps them in step with the
 * controller. Load fills the dictionary from the roaming DB. RetrieveAllLoggedOnServerWorkspaces
 * asks the controller once per logged-on account, adds missing workspaces through the factory,
 * records accepted memberships, writes this machine's local rows and then connects each workspace.
 * Permission checks run only for accounts with an accepted membership. Poller events, subscribed
 * in the constructor, rerun these steps. A deletion marks the account inactive and drops the
 * workspace once no accepted member remains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AccessControl.Client;
using API.Client.Polling;
using API.Response.Pipe;
using API.Workspace;
using BelnoZo.Branding;
using Client.Accounts;
using Client.Accounts.Providers;
using Client.Logon;
using Client.Settings;
using Client.Vault;
using Client.Workspace.Acl;
using Client.Workspace.Factory;
using Connection.Workspace.Manager;
using DB.Client;
using DB.Client.UoW;
using DB.Client.UoW.Local;
using Logging;
using SoldeLor.Cancellation;
using Workspace.Factory;

namespace Client.Workspace
{
    public interface IClientWorkspaces<WorkspaceType, VaultType>
        where WorkspaceType : class, IClientWorkspace<VaultType>
        where VaultType : class, IClientVault
    {
        /// <summary>
        /// The workspaces stored in the roaming DB go into memory.
        /// </summary>
        void Load();

        /// <summary>
        /// Asks the controller for the workspaces of every logged-on account: each is stored (or
        /// linked again), the account becomes an active member, the workspace gets its folder and
        /// its persistent connection. Gives the workspaces found.
        /// </summary>
        Task<IEnumerable<WorkspaceType>> RetrieveAllLoggedOnServerWorkspaces();

        /// <summary>
        /// Fetches each logged-on account's permissions on each workspace from the controller and
        /// applies them to the local paths.
        /// </summary>
        void CheckAllLoggedOnAccountsForPermissions();

        void Cancel(CancellationInfo info);
        void CloseAll();
    }

    /// <summary>
    /// The workspaces of this client, kept by name, and the reactions to the controller's
    /// workspace notices.
    /// </summary>
    public class ClientWorkspaces<WorkspaceType, VaultType> : IClientWorkspaces<WorkspaceType, VaultType>
        where WorkspaceType : class, IClientWorkspace<VaultType>
        where VaultType : class, IClientVault
    {
        protected readonly IAcls acls;
        protected readonly ISettings settings;
        protected readonly ILog applicationLog;
        protected readonly IClientAccounts accounts;
        protected readonly IWorkspaceApi workspaceApi;
        protected readonly LogonController logonController;
        protected readonly IApiWorkspacePoller workspaceApiEvents;
        protected readonly IWorkspaceConnectionManager workspaceConnectionManager;
        protected readonly IWorkspaceFactory<WorkspaceType, VaultType, IClientWorkspaceCreateDescriptor> factory;

        private readonly object syncRoot = new object();
        /// <summary>
        /// Keys use the default string comparer, so names that differ only in case are separate
        /// entries. All access to the dictionary goes through syncRoot.
        /// </summary>
        private readonly Dictionary<string, WorkspaceType> workspaces = new Dictionary<string, WorkspaceType>();

        public ClientWorkspaces(
            IAcls acls,
            ISettings settings,
            ILog applicationLog,
            IClientAccounts accounts,
            IWorkspaceApi workspaceApi,
            LogonController logonController,
            IApiWorkspacePoller workspaceApiEvents,
            IWorkspaceConnectionManager workspaceConnectionManager,
            IWorkspaceFactory<WorkspaceType, VaultType, IClientWorkspaceCreateDescriptor> factory)
        {
            this.acls = acls;
            this.settings = settings;
            this.applicationLog = applicationLog;
            this.accounts = accounts;
            this.workspaceApi = workspaceApi;
            this.logonController = logonController;
            this.workspaceApiEvents = workspaceApiEvents;
            this.workspaceConnectionManager = workspaceConnectionManager;
            this.factory = factory;

            // The handlers are attached as soon as the object is built, so events can arrive
            // before Load has run. In that case they see an empty dictionary.
            workspaceApiEvents.UserListUpdated += OnUpdateUserList;
            workspaceApiEvents.WorkspaceCreated += OnWorkspaceCreated;
            workspaceApiEvents.WorkspaceDeleted += OnWorkspaceDeleted;
            workspaceApiEvents.WorkspaceUpdated += OnWorkspaceUpdated;
        }

        /// <summary>
        /// The folder a workspace syncs when none is stored for it: &lt;home&gt;/&lt;AppName&gt;/&lt;workspace&gt;.
        /// </summary>
        public static string DefaultWorkspaceFolder(string workspaceName)
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), BrandSettings.AppName, workspaceName);

        public void Load()
        {
            List<Tuple<string, string>> stored;
            using (var uow = new ClientRoamingUnitOfWork())
            {
                stored = uow.Workspaces.GetAll().Select(w => Tuple.Create(w.Name, w.Label)).ToList();
            }
            // The names and labels are copied out before the unit of work is disposed, so AddOrGet
            // and the factory run with no roaming unit of work open.
            foreach (var w in stored)
                AddOrGet(new ClientWorkspaceCreateDescriptor { Name = w.Item1, Label = w.Item2, Settings = settings });
        }

        public IEnumerable<WorkspaceType> GetFolderSyncWorkspaces()
        {
            // Returns a copy, so callers can loop over it while the event handlers add or remove
            // entries.
            lock (syncRoot)
                return workspaces.Values.ToList();
        }

        public WorkspaceType GetByName(string name)
        {
            lock (syncRoot)
                return workspaces.TryGetValue(name, out WorkspaceType w) ? w : null;
        }

        private WorkspaceType AddOrGet(IClientWorkspaceCreateDescriptor desc)
        {
            lock (syncRoot)
            {
                // This is a quick check under the lock. The factory call below runs outside the
                // lock, so two callers with the same name can both create a workspace. The second
                // check keeps the first one stored and gives it to both callers.
                if (workspaces.TryGetValue(desc.Name, out WorkspaceType existing))
                    return existing;
            }
            // The factory stores the workspace (or links the stored one) before it is kept here.
            var workspace = factory.CreateWorkspace(Guid.NewGuid(), desc);
            // A null from the factory is passed on, and callers skip it.
            if (workspace == null)
                return null;
            lock (syncRoot)
            {
                if (!workspaces.ContainsKey(desc.Name))
                    workspaces[desc.Name] = workspace;
                return workspaces[desc.Name];
            }
        }

        public async Task<IEnumerable<WorkspaceType>> RetrieveAllLoggedOnServerWorkspaces()
        {
            var found = new List<WorkspaceType>();
            foreach (var account in accounts.GetLoggedOnAccounts())
            {
                List<API.Response.GetFileservers.Fileserver> fileservers;
                try
                {
                    // A failure for one account is logged and the loop moves on to the next
                    // account, so one failing account does not stop the others.
                    fileservers = workspaceApi.GetWorkspaces(account.Token);
                }
                catch (Exception e)
                {
                    applicationLog.Error("Retrieving the workspaces of " + account.Email + " failed", e);
                    continue;
                }

                foreach (var fileserver in fileservers)
                {
                    var workspace = AddOrGet(new ClientWorkspaceCreateDescriptor
                    {
                        Name = fileserver.Name,
                        Label = fileserver.Label,
                        Settings = settings,
                        StorageApiUrl = fileserver.StorageApiUrl,
                        WebDAVUrl = fileserver.WebDAVUrl
                    });
                    if (workspace == null)
                        continue;

                    // Every account the controller lists for a workspace becomes Accepted, even
                    // one that an earlier deletion notice marked Inactive.
                    acls.AddOrUpdate(workspace.ID, account.ID, AclState.Accepted);
                    EnsureLocalRecords(workspace);
                    // Accounts that share a workspace get the same instance from AddOrGet, so each
                    // workspace is kept and connected once. For example, if accounts A and B both
                    // list "docs", found holds one "docs".
                    if (!found.Contains(workspace))
                        found.Add(workspace);
                }
            }

            // The workspaces are connected one after another. Connect logs its own failures, so
            // the remaining workspaces still connect.
            foreach (var workspace in found)
                await Connect(workspace);
            return found;
        }

        /// <summary>
        /// This machine's rows of the workspace: the workspace itself and its replica with the
        /// folder it syncs (kept when one is stored).
        /// </summary>
        private void EnsureLocalRecords(WorkspaceType workspace)
        {
            try
            {
                string localReplicaID;
                using (var roaming = new ClientRoamingUnitOfWork())
                {
                    // The replica ID comes from the roaming workspace row, looked up by name. It
                    // is null when there is no such row or the row has no replica.
                    localReplicaID = roaming.Workspaces.GetByName(workspace.Name)?.LocalReplicaID;
                }

                using (var local = new ClientLocalUnitOfWork())
                {
                    // The local workspace row is created only once, marked as needing a full sync;
                    // an existing row keeps its status.
                    if (local.Workspaces.Get(workspace.ID.ToString()) == null)
                    {
                        var localWorkspace = new DB.Client.Entity.Local.Workspace { ID = workspace.ID.ToString() };
                        localWorkspace.SetFullSyncStatus(FullSyncStatus.Required);
                        local.Workspaces.Add(localWorkspace);
                    }
                    // A replica row is added only when it is missing, with the default folder, for
                    // example <UserProfile>/<AppName>/docs. An existing replica keeps its stored
                    // PreferredPath.
                    if (localReplicaID != null && local.LocalReplicas.Get(localReplicaID) == null)
                    {
                        local.LocalReplicas.Add(new DB.Client.Entity.Local.LocalReplica { ID = localReplicaID, PreferredPath = DefaultWorkspaceFolder(workspace.Name) });
                    }
                    local.Complete();
                }

                // A second unit of work reads back the committed replica, so the folder created is
                // the stored one and not necessarily the default. CreateDirectory does nothing
                // when the folder exists.
                using (var local = new ClientLocalUnitOfWork())
                {
                    var folder = localReplicaID == null ? null : local.LocalReplicas.Get(localReplicaID)?.PreferredPath;
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);
                }
            }
            catch (Exception e)
            {
                // The Accepted membership stored earlier in the retrieval stays even when this
                // step fails.
                applicationLog.Error("Storing the local records of workspace " + workspace.Name + " failed", e);
            }
        }

        /// <summary>
        /// Opens the persistent connection for the workspace, subscribed to the paths the
        /// accounts have permissions on (the whole workspace when none are known yet).
        /// </summary>
        private async Task Connect(WorkspaceType workspace)
        {
            try
            {
                var paths = accounts.GetPathPermissionsForWorkspace(workspace.Name);
                if (paths.Count == 0)
                    paths.Add("");
                await workspaceConnectionManager.ConnectWorkspace(workspace.Name, paths);
            }
            catch (Exception e)
            {
                applicationLog.Error("Connecting workspace " + workspace.Name + " failed", e);
            }
        }

        public void CheckAllLoggedOnAccountsForPermissions()
        {
            // One ID provider is built per check and shared by every permission update in it.
            var accountIDProvider = new ClientAccountIDProvider(accounts);
            foreach (var account in accounts.GetLoggedOnAccounts())
            {
                foreach (var workspace in GetFolderSyncWorkspaces())
                {
                    // Only accounts with an Accepted membership are queried. For example, if A is
                    // accepted in "docs" and inactive in "old", this makes one call, for "docs".
                    if (!acls.GetByWorkspaceAndStatus(workspace.ID, AclState.Accepted).Any(a => a.AccountID == account.ID))
                        continue;
                    try
                    {
                        // Each account and workspace pair costs one controller call. A failure is
                        // logged and both loops go on.
                        var permissions = workspaceApi.GetPermissions(account.Token, account.Email, workspace.Name);
                        PermissionManager.Instance.UpdatePermissions(workspace.Name, accountIDProvider, account.ID, permissions);
                    }
                    catch (Exception e)
                    {
                        applicationLog.Error("Checking the permissions of " + account.Email + " on " + workspace.Name + " failed", e);
                    }
                }
            }
        }

        public void Cancel(CancellationInfo info)
        {
            // The loop runs over a copy, so handlers that remove workspaces meanwhile do not
            // disturb it.
            foreach (var workspace in GetFolderSyncWorkspaces())
                workspace.Cancel(info);
        }

        public void CloseAll()
        {
            foreach (var workspace in GetFolderSyncWorkspaces())
            {
                try
                {
                    // This is a blocking wait. If Close fails, its exception reaches the catch
                    // below, the disconnect is skipped and the workspace stays in the dictionary.
                    workspace.Close().Wait();
                    workspaceConnectionManager.DisconnectWorkspace(workspace.Name);
                }
                catch (Exception e)
                {
                    applicationLog.Error("Closing workspace " + workspace.Name + " failed", e);
                }
            }
        }

        protected virtual void OnUpdateUserList(object sender, PipeMessageEventArgs<UpdateUserList> args)
        {
            applicationLog.Info("User list of workspace " + args.PipeMessage.WorkspaceName + " changed");
            // The notice's workspace is only logged; every accepted pair is checked again.
            CheckAllLoggedOnAccountsForPermissions();
        }

        protected virtual void OnWorkspaceCreated(object sender, PipeMessageEventArgs<NewWorkspace> args)
        {
            applicationLog.Info("Workspace " + args.PipeMessage.WorkspaceName + " created");
            // Blocks the event thread until the whole retrieval, connects included, has finished.
            // The new workspace turns up because the controller is asked again for every account.
            RetrieveAllLoggedOnServerWorkspaces().Wait();
        }

        /// <summary>
        /// The workspace is closed, disconnected and forgotten here; its files stay.
        /// </summary>
        protected virtual void OnWorkspaceDeleted(object sender, PipeMessageEventArgs<DeleteLocalWorkspace> args)
        {
            applicationLog.Info("Workspace " + args.PipeMessage.WorkspaceName + " deleted");
            var workspace = GetByName(args.PipeMessage.WorkspaceName);
            if (workspace == null)
                return;
            // An unknown account name leaves all memberships as they are, but the check for
            // accepted members below still runs.
            var account = accounts.GetAccountByServerUserName(args.PipeMessage.AccountName);
            if (account != null)
                acls.AddOrUpdate(workspace.ID, account.ID, AclState.Inactive);
            // Another accepted account keeps the workspace. For example, with A and B accepted, a
            // notice for A makes A Inactive and B keeps the workspace open.
            if (acls.GetByWorkspaceAndStatus(workspace.ID, AclState.Accepted).Any())
                return;
            // Running work is cancelled first, then the close is awaited, then the workspace is
            // disconnected and removed, so a later GetByName returns null. The membership rows
            // stay stored.
            workspace.Cancel(new CancellationInfo("ClientWorkspaces", "Workspace deleted"));
            workspace.Close().Wait();
            workspaceConnectionManager.DisconnectWorkspace(workspace.Name);
            lock (syncRoot)
                workspaces.Remove(workspace.Name);
        }

        /// <summary>
        /// A workspace update may change permissions (the controller sends one on a grant), so
        /// they are fetched again.
        /// </summary>
        protected virtual void OnWorkspaceUpdated(object sender, PipeMessageEventArgs<UpdateWorkspace> args)
        {
            applicationLog.Info("Workspace " + args.PipeMessage.WorkspaceName + " updated");
            // This runs the same full recheck as a user-list change.
            CheckAllLoggedOnAccountsForPermissions();
        }
    }
}
