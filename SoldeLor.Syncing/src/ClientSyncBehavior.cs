/*
 * Client-side sync behavior that also keeps the local replica as an ILoadable when it implements
 * that interface. Both constructors call Setup after the base constructor has stored the replicas,
 * so the check sees the stored value.
 */
using Logging;
using SoldeLor;
using SoldeLor.Replica;
using SoldeLor.Utils.Loading;

namespace SoldeLor.Syncing
{
    public class ClientSyncBehavior : SyncBehavior
    {
        /// <summary>
        /// Stays null when the local replica is null or does not implement ILoadable.
        /// </summary>
        private ILoadable loadableLocalReplica;

        public ClientSyncBehavior(ILocalReplica localReplica, IRemoteReplica remoteReplica) : base(localReplica, remoteReplica)
        {

            Setup();
        }

        public ClientSyncBehavior(ILocalReplica localReplica, IRemoteReplica remoteReplica, ILog log)
        : base(localReplica, remoteReplica, log)
        {
            Setup();
        }

        // Setup ILoadable injection
        private void Setup()
        {
            if (localReplica != null)
            {
                if (localReplica is ILoadable)
                {
                    loadableLocalReplica = localReplica as ILoadable;
                }
            }

        }

        public override void SyncReplicas()
        {
        }
    }
}
