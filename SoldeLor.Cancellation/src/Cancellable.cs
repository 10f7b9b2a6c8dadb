using System;

namespace SoldeLor.Cancellation
{
    /// <summary>
    /// Cancel once: the first Cancel moves Status to Initiated and calls DoCancel, which calls
    /// Confirm on the ConfirmCancel when done; Status is then Cancelled. Later calls do nothing.
    /// Exceptions of DoCancel reach the caller of Cancel.
    /// </summary>
    public abstract class Cancellable : ICancellable, IDisposable
    {
        private readonly object cancelLock = new object();
        private volatile CancellationState status = CancellationState.NotInitiated;

        /// <summary>
        /// The confirmation of the cancellation under way, null before Cancel.
        /// </summary>
        protected ConfirmCancel currentConfirm;

        public CancellationState Status => status;

        public virtual void Cancel(CancellationInfo info)
        {
            ConfirmCancel confirm;
            lock (cancelLock)
            {
                if (status != CancellationState.NotInitiated) return;
                status = CancellationState.Initiated;
                confirm = new ConfirmCancel(() => status = CancellationState.Cancelled);
                currentConfirm = confirm;
            }
            DoCancel(confirm, info);
        }

        protected abstract void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
