using System;
using System.Threading;

namespace SoldeLor.Cancellation
{
    /// <summary>
    /// Handed to DoCancel; the object calls Confirm when its cancellation is complete, at once or
    /// later (e.g. after a pending batch was flushed). Only the first Confirm counts.
    /// </summary>
    public class ConfirmCancel
    {
        private readonly ManualResetEventSlim confirmed = new ManualResetEventSlim(false);
        private readonly Action onConfirmed;
        private int done;

        internal ConfirmCancel(Action onConfirmed)
        {
            this.onConfirmed = onConfirmed;
        }

        public bool IsConfirmed => confirmed.IsSet;

        public void Confirm()
        {
            if (Interlocked.Exchange(ref done, 1) == 1) return;
            onConfirmed?.Invoke();
            confirmed.Set();
        }

        /// <summary>
        /// True when confirmed within the timeout.
        /// </summary>
        public bool Wait(TimeSpan timeout)
        {
            return confirmed.Wait(timeout);
        }
    }
}
