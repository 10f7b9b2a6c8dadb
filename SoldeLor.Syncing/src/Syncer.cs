/*
 * Wraps one sync description of type T. Scheduling and cancellation requests are passed on to an
 * ISyncScheduler. The constructor installs a SyncInfoHandler as the notifier of the sync
 * description. Each ETA or status change it reports updates the public SyncInfo, and
 * SyncInfoChanged is then raised with that same instance. Dispose detaches these handlers.
 */
using Logging;
using SoldeLor.Cancellation;
using SoldeLor.Messaging;
using SoldeLor.Replica;
using SoldeLor.Syncing.Scheduling;
using System;

namespace SoldeLor.Syncing
{
    public class Syncer<T>:Cancellable where T:ISyncInfo
    {
        #region private members
        private Guid id;
        private bool disposed = false;
        private T syncInfo;
        private ILog syncLog;
        private readonly ISyncScheduler<T> syncScheduler;
        private SyncInfoHandler infoHandler = new SyncInfoHandler();

        #endregion
        public SyncInfo SyncInfo = new SyncInfo(new Eta());
        public event EventHandler<SyncerEventArgs> SyncInfoChanged;

        public Syncer(T syncInfo,ILog syncLog,ISyncScheduler<T> syncScheduler)
        {
            this.syncLog = syncLog;
            this.syncInfo = syncInfo;
            this.syncScheduler = syncScheduler;
            // Setting the notifier before subscribing links this syncer's handlers to updates from
            // syncInfo. Without it, SyncInfo would never change.
            syncInfo.SyncInfoNotifier = infoHandler;
            infoHandler.EtaChanged += OnEtaChanged;
            infoHandler.SyncStatusChanged += OnSyncStatusChanged;
        }

        public void ScheduleSync(string caller,string reason)
        {
            syncScheduler.ScheduleSync(syncInfo, caller, reason);
        }

        public void CancelSync(string caller,string reason)
        {
            syncScheduler.CancelSync(syncInfo, caller, reason);
        }


        ~Syncer() {Dispose(false);}

        /// <summary>
        /// The scheduler is asked to cancel before the cancellation is confirmed, so confirmation
        /// comes after the request has been passed on.
        /// </summary>
        protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
        {
            syncScheduler.CancelSync(syncInfo, info.Caller, info.Reason);
            confirmCancel.Confirm();
        }

        private void OnEtaChanged(object o, EtaAndProgressionArgsEventArgs e)
        {
            // Every event carries the same SyncInfo object, so subscribers see later updates
            // through any reference they keep.
            this.SyncInfo.UpdateEta(e.ETA, e.Progression);
            SyncInfoChanged?.Invoke(this, new SyncerEventArgs(this.SyncInfo));
        }

        private void OnSyncStatusChanged(object o, SyncStatusEventArgs e)
        {
            this.SyncInfo.UpdateSyncStatus(e.State);
            SyncInfoChanged?.Invoke(this, new SyncerEventArgs(this.SyncInfo));
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls, and a finalizer call after an explicit Dispose, return at once, so
            // the base Dispose runs only once.
            if (disposed) { return; }
            if (disposing)
            {
                infoHandler.EtaChanged -= OnEtaChanged;
                infoHandler.SyncStatusChanged -= OnSyncStatusChanged;
                infoHandler = null;
            }
            disposed = true;
            base.Dispose(disposing);
        }
    }
}
