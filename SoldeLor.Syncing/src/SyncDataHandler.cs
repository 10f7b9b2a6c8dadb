/*
 * Base for sync handlers that move data. It tracks processed, remaining and total byte counts and
 * turns them into a percentage Progress. Dispose unsubscribes the handler from
 * SyncProgressDelegator, which the upload and download subclasses join in their constructors, and
 * disposal runs at most once. Completed sets the counters to finished before the base completion
 * runs.
 */
using Logging;
using SoldeLor.Event;
using SoldeLor.Replica;
using System;

namespace SoldeLor.Syncing
{
    public abstract class SyncDataHandler : SyncHandler, ISyncDataHandler
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(SyncDataHandler));

        /// <summary>
        /// Stops a repeated Dispose from unsubscribing a second time.
        /// </summary>
        bool disposed = false;

        public long ProcessedDataSize { get; protected set; } = 0;
        public long RemainingDataSize { get; protected set; } = 0;
        public long TotalDataSize { get; protected set; } = 0;

        /// <param name="UniqueSyncjobId">Identifier of the synchronisation process this event handler belongs to</param>
        protected SyncDataHandler(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
        : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Only the explicit Dispose path unsubscribes. With disposing false the handler is
            // just marked as disposed.
            if (disposing)
            {
                SyncProgressDelegator.Instance.Unsubscribe(this);
            }

            disposed = true;
        }

        public virtual void OnSyncDataProcessed(SyncDataDirection direction, long processedData)
        {
            // processedData is treated as a running total rather than an increment, because it
            // replaces the stored count.
            ProcessedDataSize = processedData;
            RemainingDataSize = TotalDataSize - ProcessedDataSize;
    

            // A zero total would divide by zero, so Progress is reported as 100 at once. Otherwise
            // 250 of 1000 bytes gives 750 remaining and Progress 25.
            if (TotalDataSize == 0)
            {
                Progress = 100;
                return;
            }
            Progress = ((double)ProcessedDataSize / (double)TotalDataSize) * 100;
        }

        protected override void Completed()
        {
            // Make sure it is 100%, otherwise UI may think it syncing, even if done.
            ProcessedDataSize = TotalDataSize;
            RemainingDataSize = 0;
            base.Completed();
        }
    }
}
