/*
 * Creates or reuses the roaming database record for a workspace, and forces a full sync each time
 * a workspace is opened. Create looks the workspace up by name and either inserts new workspace
 * and local replica rows or reuses the stored replica. It then copies the label, auto-connect
 * flag, URLs and email setting onto the record, commits, and returns a workspace whose vault is
 * null; ServiceWorkspaces attaches one through SetVault before opening. URLs flow both ways: a URL
 * on the descriptor overwrites the stored one, and a stored URL fills an empty descriptor field.
 * Open sets the local record's full-sync status to Required, then runs the base open.
 */
using Client.Vault.Service;
using Client.Workspace;
using Client.Workspace.Factory;
using DB;
using DB.Client.Workspace.UnitOfWork;
using IO.Path;
using Logging;
using System;
using System.Threading.Tasks;
using SoldeLor.Cancellation;

namespace Service.Workspace
{
    /// <summary>
    /// Service-side workspace that adds database bookkeeping to the client workspace; the generic
    /// parameters are only passed through to the base class.
    /// </summary>
    public class ServiceWorkspace<WorkspaceType, VaultType> : ClientWorkspace<WorkspaceType, VaultType>, IServiceWorkspace<VaultType>
        where WorkspaceType : class, IServiceWorkspace<VaultType>
        where VaultType : class, IServiceVault
    {

        public ServiceWorkspace(Guid id, IClientWorkspaceCreateDescriptor desc, IRelativePathFactory relativePathFactory, VaultType vault) : base(id, desc, relativePathFactory, vault)
        {
        }

        /// <summary>
        /// Uses the local unit of work, not the roaming one that Create uses, to mark this
        /// workspace's record as needing a full sync.
        /// </summary>
        public override async Task Open()
        {
            using (var uow = new ClientLocalWorkspaceUnitOfWork())
            {
                var workspaceEntity = uow.Workspaces.Get(ID.ToString());
                // When no local record exists for this ID, nothing is changed or committed, and
                // the open still goes ahead.
                if (workspaceEntity != null)
                {
                    workspaceEntity.SetFullSyncStatus(DB.Client.FullSyncStatus.Required);
                    uow.Complete();
                }
            }

            
            // Runs only after the unit of work above has been disposed, so the status change is
            // finished before the base open starts.
            await  base.Open();
        }

        /// <summary>
        /// Being a static field of a generic class, each closed generic type gets its own logger
        /// instance.
        /// </summary>
        static ILog log = LogManager.GetClassLogger(typeof(ServiceWorkspace<WorkspaceType, VaultType>));

        /// <summary>
        /// Returns null instead of throwing when any step fails, including parsing a stored URL or
        /// replica ID.
        /// </summary>
        public static WorkspaceType Create(
            Guid id,
            IRelativePathFactory relativePathFactory,
            IClientWorkspaceCreateDescriptor desc)
        {
            using (var uow = new ClientRoamingWorkspaceUnitOfWork())
            {
                try
                {
                    //get existing databasenames meybe the user is unlinked and linked
                    var dbWorkspace = uow.Workspaces.GetByName(desc.Name);

                    //no existing dbWorkspace create
                    DB.Client.Entity.LocalReplica localReplica;
                    // New workspace: the replica takes the settings' default auto-sync interval
                    // and the SolFS drive type, stored as an int.
                    if (dbWorkspace == null)
                    {
                        dbWorkspace = uow.Workspaces.CreateWorkspace(id, desc.Name, desc.Label);
                        localReplica = uow.LocalReplicas.CreateReplica(desc.Settings.DefaultAutoSyncInterval, (int)DB.Client.VirtualDriveType.SolFS);
                    }
                    else //use existing
                    {
                        // Existing workspace: the replica is read from the roaming store by its
                        // stored ID, and the local store is checked separately for the drive type.
                        localReplica = uow.LocalReplicas.GetByID(
                            new Guid(dbWorkspace.LocalReplicaID));

                        using (var localUoW = new ClientLocalWorkspaceUnitOfWork())
                        {
                            var localReplicaEntity = localUoW.LocalReplicas.GetByID(new Guid(dbWorkspace.LocalReplicaID));
                            // When the local replica is missing or is not an external drive,
                            // ImportType stays as the caller set it.
                            if(localReplicaEntity != null && localReplicaEntity.GetVirtualDriveType() == DB.Client.VirtualDriveType.ExternalDrive)
                            {
                                // for external drives we can simply set import to true always
                                desc.ImportType = Client.Vault.Status.VaultType.ExistingCloneFromPeer;
                            }
                        }
                    }

                    //set the label
                    dbWorkspace.Label = desc.Label;

                    //set autoconnect
                    dbWorkspace.AutoConnect = true.ToString();

                    //acl passwords for who have revision rights
                    dbWorkspace.AllowManualRevisions = "";

                    // For example, a descriptor URL overwrites the stored one; a null descriptor
                    // URL with a stored string gets that string parsed into a Uri; both null
                    // leaves both unset.
                    if (desc.StorageApiUrl != null)
                    {
                        dbWorkspace.StorageApiUrl = desc.StorageApiUrl.ToString();
                    }
                    else if (dbWorkspace.StorageApiUrl != null)
                    {
                        desc.StorageApiUrl = new Uri(dbWorkspace.StorageApiUrl);
                    }

                    if (desc.WebDAVUrl != null)
                    {
                        dbWorkspace.WebdavUrl = desc.WebDAVUrl.ToString();
                    }
                    else if (dbWorkspace.WebdavUrl != null)
                    {
                        desc.WebDAVUrl = new Uri(dbWorkspace.WebdavUrl);
                    }

                    //check if only team memebers are allowed to use the email folders
                    dbWorkspace.Email2FolderOnlyAllowTeamMembers = desc.Email2FolderOnlyAllowTeamMembers.ToString();

                    // When the replica lookup returns null, the record keeps whatever
                    // LocalReplicaID it already had.
                    if (localReplica != null)
                        dbWorkspace.LocalReplicaID = localReplica.ID;

                    // For a reused record, the returned workspace takes the stored ID rather than
                    // the id argument.
                    uow.Complete();

                    return new ServiceWorkspace<WorkspaceType, VaultType>(
                        new Guid(dbWorkspace.ID), desc, relativePathFactory, null) as WorkspaceType;
                }
                catch (Exception e)
                {
                    // The using block still disposes the unit of work; callers must handle a null
                    // result.
                    log.Error("Faild to create or update workspace " + desc.Name + " - " + desc.Label, e);
                    return null;
                }
            }
        }
    }
}
