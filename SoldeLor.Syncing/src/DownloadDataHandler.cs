/*
 * Base for handlers that bring data from the remote side. Each instance subscribes to
 * SyncProgressDelegator when it is constructed, and the inherited Dispose unsubscribes it. After
 * the base has updated the byte counters, only download notifications are passed on to the ETA and
 * progress session of this handler's sync job.
 */
using Logging;
using Logging.Targets;
using SoldeLor;
using SoldeLor.Event;
using SoldeLor.Replica;
using System;

namespace SoldeLor.Syncing
{
    public abstract class DownloadDataHandler : SyncDataHandler, IDownloadDataHandler
    {
        protected DownloadDataHandler(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
        : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            SyncProgressDelegator.Instance.Subscribe(this);
        }

        public override void OnSyncDataProcessed(SyncDataDirection direction, long processedData)
        {
            base.OnSyncDataProcessed(direction, processedData);
            if (direction == SyncDataDirection.Download)
            {
                EtaAndProgressManager.Instance.GetSessionByGuid(SyncId).UpdateHandler(this);
            }
        }
    }
}
