using System;
using System.Threading;

namespace SoldeLor.Cancellation
{
    /// <summary>
    /// Cancellable that owns a token source: Cancel cancels the token before DoCancel runs, so
    /// work started with GetToken() stops.
    /// </summary>
    public abstract class CancellableByToken : Cancellable, ICancellableByToken
    {
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();
        private bool disposed;

        public Guid UniqueId { get; } = Guid.NewGuid();

        public bool IsCancelled => tokenSource.IsCancellationRequested;

        public CancellationToken GetToken()
        {
            return tokenSource.Token;
        }

        public override void Cancel(CancellationInfo info)
        {
            try
            {
                if (!disposed) tokenSource.Cancel();
            }
            catch (ObjectDisposedException) { }
            base.Cancel(info);
        }

        /// <summary>
        /// Throws OperationCanceledException once Cancel was called.
        /// </summary>
        public virtual void ThrowWhenCancelled()
        {
            if (tokenSource.IsCancellationRequested)
                throw new OperationCanceledException(tokenSource.Token);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed) return;
            disposed = true;
            if (disposing) tokenSource.Dispose();
            base.Dispose(disposing);
        }
    }
}
