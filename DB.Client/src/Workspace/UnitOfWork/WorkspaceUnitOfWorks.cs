/*
 * Two narrow units of work, one on the roaming store and one on this machine's store, each
 * offering only workspaces and replicas. Both follow one pattern. The public constructors build a
 * context, either the default or one from the given SqliteInfo. The private constructor hands that
 * context to the base and to both repositories, so workspace and replica changes are tracked by
 * the same context.
 */
using DB.Client.Context;
using DB.Client.Context.Local;
using DB.Client.Repository;
using DB.Client.Repository.Local;
using DB.Data.Connection;

namespace DB.Client.Workspace.UnitOfWork
{
    /// <summary>
    /// Workspaces and their replicas in the roaming store.
    /// </summary>
    public class ClientRoamingWorkspaceUnitOfWork : global::DB.UnifOfWork.UnitOfWork
    {
        public RoamingWorkspaceRepository Workspaces { get; private set; }
        public RoamingLocalReplicaRepository LocalReplicas { get; private set; }

        public ClientRoamingWorkspaceUnitOfWork() : this(new ClientRoamingContext())
        {
        }

        public ClientRoamingWorkspaceUnitOfWork(SqliteInfo databaseInfo) : this(new ClientRoamingContext(databaseInfo))
        {
        }

        /// <summary>
        /// Base and both repositories share this context, so a workspace and a replica created here
        /// are tracked by one context.
        /// </summary>
        private ClientRoamingWorkspaceUnitOfWork(ClientRoamingContext context) : base(context)
        {
            Workspaces = new RoamingWorkspaceRepository(context);
            LocalReplicas = new RoamingLocalReplicaRepository(context);
        }
    }

    /// <summary>
    /// Workspaces and their replicas in this machine's store.
    /// </summary>
    public class ClientLocalWorkspaceUnitOfWork : global::DB.UnifOfWork.UnitOfWork
    {
        public LocalWorkspaceRepository Workspaces { get; private set; }
        public ILocalReplicaRepository LocalReplicas { get; private set; }

        public ClientLocalWorkspaceUnitOfWork() : this(new ClientLocalContext())
        {
        }

        public ClientLocalWorkspaceUnitOfWork(SqliteInfo databaseInfo) : this(new ClientLocalContext(databaseInfo))
        {
        }

        /// <summary>
        /// The replica repository is held as ILocalReplicaRepository, so callers see only the
        /// interface's members.
        /// </summary>
        private ClientLocalWorkspaceUnitOfWork(ClientLocalContext context) : base(context)
        {
            Workspaces = new LocalWorkspaceRepository(context);
            LocalReplicas = new LocalReplicaRepository(context);
        }
    }
}
