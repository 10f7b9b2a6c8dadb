/*
 * Base for handlers that pull data from the remote replica. Each instance registers with the
 * progress delegator when it is built, and only download progress reports refresh its entry in the
 * ETA session for its sync id.
 */
using System;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;

namespace SoldeLor.Syncing
{
    public abstract class ClientDownloadDataHandler : ClientSyncDataHandler, IClientDownloadDataHandler
    {
        protected ClientDownloadDataHandler(IIdentifiable UniqueSyncjobId,
            ICompareEvent pEvent,
            IClientLocalReplica pLocal,
            IRemoteReplica pRemote,
            ISyncNodeCache nodeCache, Logging.ILog logger)
            : base (UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            // This registration is paired with the Unsubscribe call in the inherited Dispose, so
            // an instance stays registered until it is disposed.
            SyncProgressDelegator.Instance.Subscribe(this);
        }

        public override void OnSyncDataProcessed(SyncDataDirection direction, long processedData)
        {
            base.OnSyncDataProcessed(direction, processedData);

            // Upload reports still update the counters through the base call, but they leave the
            // session alone.
            if (direction == SyncDataDirection.Download)
                EtaAndProgressManager.Instance.GetSessionByGuid(SyncId).UpdateHandler(this);

        }
    }
}
