/*
 * Tracks data counts and percentage progress for a sync handler that moves data. Subclasses
 * subscribe to the progress delegator, and Dispose unsubscribes. Each progress report sets the
 * processed size, and the remaining size and Progress are derived from it. Completed forces the
 * counters to their finished values before the base completion runs.
 */
using System;
using Logging;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;
using SoldeLor.Utils;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Handles a data separated sync member
    /// </summary>
    public abstract class ClientSyncDataHandler : ClientSyncHandler, IClientSyncDataHandler
    {
        private static readonly Logging.ILog log = LogManager.GetClassLogger(typeof(SyncDataHandler));

        private bool disposed = false;

        /// <summary>
        /// How much data did we process
        /// </summary>
        public long ProcessedDataSize { get; protected set; }

        /// <summary>
        /// How much data will we have to process
        /// </summary>
        public long RemainingDataSize { get; protected set; }

        /// <summary>
        /// How much data will we have to process
        /// </summary>
        public long TotalDataSize { get; protected set; }

        protected ClientSyncDataHandler(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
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
            // Repeated Dispose calls return here, so unsubscribing happens at most once.
            if (disposed)
                return;

            if (disposing)
            {
                SyncProgressDelegator.Instance.Unsubscribe(this);
            }
            disposed = true;
        }

        /// <summary>
        /// processedData is a running total, not an increment. With TotalDataSize 200 and
        /// processedData 50, RemainingDataSize becomes 150 and Progress becomes 25.
        /// </summary>
        public virtual void OnSyncDataProcessed(SyncDataDirection direction, long processedData)
        {
            ProcessedDataSize = processedData;
            RemainingDataSize = TotalDataSize - ProcessedDataSize;
            // A zero total would divide by zero, so an unsized transfer reports 100 percent at
            // once.
            if (TotalDataSize == 0)
            {
                Progress = 100;
                return;
            }
            Progress = (((double)ProcessedDataSize / (double)TotalDataSize)) * 100;
        }

        protected override void Completed()
        {
            ProcessedDataSize = TotalDataSize;
            RemainingDataSize = 0;
            base.Completed();
        }
    }
}
