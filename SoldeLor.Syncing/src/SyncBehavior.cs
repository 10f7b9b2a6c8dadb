using Logging;
using SoldeLor;
using SoldeLor.Replica;
using SoldeLor.Utils.Loading;
using SoldeLor.Utilities;

namespace SoldeLor.Syncing
{
    //
    // Summary:
    //     A SyncBehavior contains core behavior of SoldeLor when in a syncsession.
    public abstract class SyncBehavior : ISyncBehavior
    {

        /// <summary>
        /// Class-wide logger, separate from the per-session syncLog.
        /// </summary>
        private static readonly ILog Log = LogManager.GetClassLogger(typeof(SyncBehavior));

        /// <summary>
        /// The replicas are assigned only in the constructor and may be null if callers pass null.
        /// </summary>
        protected ILocalReplica localReplica { get; private set; }
        protected IRemoteReplica remoteReplica { get; private set; }
        /// <summary>
        /// Set only by the three-argument constructor; it stays null otherwise, so callers must
        /// check it before use.
        /// </summary>
        protected ILog syncLog;

        //
        // Summary:
        //     Creates a new instance of SyncBehavior.
        //
        // Parameters:
        //   local:
        //     The local ILcalReplica that specefies the local side of a syncsession.
        //
        //   remoteReplica:
        //     The remote IRemoteReplica that specifies the remote side/other side of a syncsession.
        public SyncBehavior(ILocalReplica localReplica, IRemoteReplica remoteReplica)
        {
            this.localReplica = localReplica;
            this.remoteReplica = remoteReplica;
        }

        //
        // Summary:
        //     Creates a new instance of SyncBehavior
        //
        // Parameters:
        //   localReplica:
        //     The local ILcalReplica that specefies the local side of a syncsession.
        //
        //   remoteReplica:
        //     The remote IRemoteReplica that specifies the remote side/other side of a syncsession.
        //
        //   log:
        //     The ILog model that is injected to perform logging whilst syncing.
        public SyncBehavior(ILocalReplica localReplica, IRemoteReplica remoteReplica, ILog log)
            : this(localReplica, remoteReplica)
        {
            syncLog = log;
        }

        /// <summary>
        /// Each subclass implements one sync pass between the local and remote replica.
        /// </summary>
        public abstract void SyncReplicas();
    }
}
