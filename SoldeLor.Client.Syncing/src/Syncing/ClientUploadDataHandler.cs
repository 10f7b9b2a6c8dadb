/*
 * Base for handlers that push data to the remote replica. It mirrors the download base: it
 * registers with the progress delegator on construction and refreshes the ETA session for its sync
 * id only on upload reports.
 */
using SoldeLor.Client.Replica;
using SoldeLor.Event;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Handles a data separated sync member upload
    /// </summary>
    public abstract class ClientUploadDataHandler : ClientSyncDataHandler, IClientUploadDataHandler
    {
        protected ClientUploadDataHandler(IIdentifiable UniqueSyncjobId,
            ICompareEvent pEvent,
            IClientLocalReplica pLocal,
            Replica.IRemoteReplica pRemote,
            ISyncNodeCache nodeCache, Logging.ILog logger)
            : base (UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            // The inherited Dispose removes this registration again.
            SyncProgressDelegator.Instance.Subscribe(this);
        }

        public override void OnSyncDataProcessed(SyncDataDirection direction, long processedData)
        {
            base.OnSyncDataProcessed(direction, processedData);
            if (direction == SyncDataDirection.Upload)
                EtaAndProgressManager.Instance.GetSessionByGuid(SyncId).UpdateHandler(this);
        }
    }
}
