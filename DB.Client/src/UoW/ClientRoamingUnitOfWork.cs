/*
 * Gathers the roaming store's repositories for accounts, workspaces, replicas, permissions, ACLs
 * and settings around one context, so they share one change tracker. Both public constructors end
 * in the private one, with either a default context or one built from the given SqliteInfo.
 */
using DB.Client.Context;
using DB.Client.Entity;
using DB.Client.Repository;
using DB.Data.Connection;

namespace DB.Client.UoW
{
    /// <summary>
    /// All repositories of the roaming store (roaming.db) on one context.
    /// </summary>
    public class ClientRoamingUnitOfWork : global::DB.UnifOfWork.UnitOfWork
    {
        public RoamingAccountRepository Accounts { get; private set; }
        public RoamingWorkspaceRepository Workspaces { get; private set; }
        public RoamingLocalReplicaRepository LocalReplicas { get; private set; }
        public PermissionRepository Permissions { get; private set; }
        /// <summary>
        /// ACLs and settings need nothing beyond generic table access, so they use the plain
        /// repository.
        /// </summary>
        public global::DB.Repository.Repository<Acl> Acls { get; private set; }
        public global::DB.Repository.Repository<Setting> Settings { get; private set; }

        public ClientRoamingUnitOfWork() : this(new ClientRoamingContext())
        {
        }

        public ClientRoamingUnitOfWork(SqliteInfo databaseInfo) : this(new ClientRoamingContext(databaseInfo))
        {
        }

        /// <summary>
        /// Every repository gets the same context instance as the base unit of work, so an entity
        /// added through one repository is tracked by the context all the others use.
        /// </summary>
        private ClientRoamingUnitOfWork(ClientRoamingContext context) : base(context)
        {
            Accounts = new RoamingAccountRepository(context);
            Workspaces = new RoamingWorkspaceRepository(context);
            LocalReplicas = new RoamingLocalReplicaRepository(context);
            Permissions = new PermissionRepository(context);
            Acls = new global::DB.Repository.Repository<Acl>(context);
            Settings = new global::DB.Repository.Repository<Setting>(context);
        }
    }
}
