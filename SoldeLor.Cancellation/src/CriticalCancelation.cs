using System;

using Logging;

namespace SoldeLor.Cancellation
{
    /// <summary>
    /// Cancellable whose Cancel waits until DoCancel confirmed (at most ConfirmTimeout), also when
    /// another thread started the cancellation.
    /// </summary>
    public abstract class CriticalCancelation : Cancellable, ICriticalCancelation
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(CriticalCancelation));

        protected virtual TimeSpan ConfirmTimeout => TimeSpan.FromMinutes(2);

        public override void Cancel(CancellationInfo info)
        {
            base.Cancel(info);
            var confirm = currentConfirm;
            if (confirm != null && !confirm.Wait(ConfirmTimeout))
            {
                log.Warn(GetType().Name + " did not confirm its cancellation by " + info + " within " + ConfirmTimeout);
            }
        }
    }
}
