using System;
using System.Collections.Generic;
using System.Timers;

using Logging;

namespace Utils.Delay
{
    /// <summary>
    /// Debounce queue: changes added with AddChange are held until ProcessChangesDelay seconds
    /// pass without a new change; then DelayElapsed is raised once with all of them. Flush raises
    /// the pending batch at once and then Flushed.
    /// </summary>
    public class DelayedQueueComponent<T> : IDisposable
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(DelayedQueueComponent<T>));

        protected readonly List<T> eventChanges = new List<T>();
        protected DateTime lastChangeTimeStamp = DateTime.MinValue;
        protected Timer delayTimer;

        private readonly object notifyLock = new object();
        private bool disposed;

        public DelayedQueueComponent()
        {
            delayTimer = new Timer { AutoReset = false };
            delayTimer.Elapsed += OnTimerElapsed;
        }

        /// <summary>
        /// Quiet time in seconds before a batch is raised.
        /// </summary>
        public double ProcessChangesDelay { get; set; } = 1;

        public event EventHandler<DelayedQueueChangedEventArgs<T>> DelayElapsed;
        public event EventHandler Flushed;

        public virtual void AddChange(T change)
        {
            lock (eventChanges)
            {
                eventChanges.Add(change);
            }
            lastChangeTimeStamp = DateTime.Now;
            StartTimer();
        }

        /// <summary>
        /// Stops the timer and raises DelayElapsed with every queued change (nothing when empty).
        /// </summary>
        public virtual void NotifyChanges()
        {
            if (!disposed) delayTimer.Enabled = false;
            List<T> changes;
            lock (eventChanges)
            {
                changes = new List<T>(eventChanges);
                eventChanges.Clear();
            }
            if (changes.Count > 0)
            {
                OnChanged(changes);
            }
        }

        /// <summary>
        /// Raises the pending changes now, then Flushed.
        /// </summary>
        public void Flush()
        {
            lock (notifyLock)
            {
                NotifyChanges();
            }
            Flushed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// (Re)starts the wait: the batch goes out ProcessChangesDelay seconds after the last change.
        /// </summary>
        protected void StartTimer()
        {
            if (disposed) return;
            lock (delayTimer)
            {
                delayTimer.Enabled = false;
                delayTimer.Interval = Math.Max(1, ProcessChangesDelay * 1000);
                delayTimer.Enabled = true;
            }
        }

        protected void OnChanged(List<T> changes)
        {
            DelayElapsed?.Invoke(this, new DelayedQueueChangedEventArgs<T>(changes));
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // A change that came in while the timer fired moves the deadline on.
                var remaining = lastChangeTimeStamp.AddSeconds(ProcessChangesDelay) - DateTime.Now;
                if (remaining.TotalMilliseconds > 1)
                {
                    lock (delayTimer)
                    {
                        if (disposed) return;
                        delayTimer.Interval = remaining.TotalMilliseconds;
                        delayTimer.Enabled = true;
                    }
                    return;
                }
                lock (notifyLock)
                {
                    NotifyChanges();
                }
            }
            catch (Exception ex)
            {
                log.Error("Delayed queue failed to notify changes", ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            disposed = true;
            if (disposing)
            {
                lock (delayTimer)
                {
                    delayTimer.Enabled = false;
                    delayTimer.Elapsed -= OnTimerElapsed;
                    delayTimer.Dispose();
                }
            }
        }
    }
}
