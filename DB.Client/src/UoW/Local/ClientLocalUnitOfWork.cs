/*
 * Gathers this machine's repositories for accounts, workspaces, ACLs, replicas and settings around
 * one context. The public constructors build it, default or from the given SqliteInfo, and the
 * private one hands it on.
 */
using DB.Client.Context.Local;
using DB.Client.Repository.Local;
using DB.Data.Connection;

namespace DB.Client.UoW.Local
{
    /// <summary>
    /// All repositories of this machine's store (local.db) on one context.
    /// </summary>
    public class ClientLocalUnitOfWork : global::DB.UnifOfWork.UnitOfWork
    {
        /// <summary>
        /// Accounts, ACLs, replicas and settings are exposed through their interfaces, workspaces
        /// through the concrete class.
        /// </summary>
        public IAccountRepository Accounts { get; private set; }
        public LocalWorkspaceRepository Workspaces { get; private set; }
        public IAclRepository Acls { get; private set; }
        public ILocalReplicaRepository LocalReplicas { get; private set; }
        public ILocalSettingRepository LocalSettings { get; private set; }

        public ClientLocalUnitOfWork() : this(new ClientLocalContext())
        {
        }

        public ClientLocalUnitOfWork(SqliteInfo databaseInfo) : this(new ClientLocalContext(databaseInfo))
        {
        }

        /// <summary>
        /// One context for the base and every repository, so their changes are tracked together.
        /// </summary>
        private ClientLocalUnitOfWork(ClientLocalContext context) : base(context)
        {
            Accounts = new LocalAccountRepository(context);
            Workspaces = new LocalWorkspaceRepository(context);
            Acls = new LocalAclRepository(context);
            LocalReplicas = new LocalReplicaRepository(context);
            LocalSettings = new LocalSettingRepository(context);
        }
    }
}
