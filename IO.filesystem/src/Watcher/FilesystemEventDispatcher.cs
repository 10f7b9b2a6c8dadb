using ErrorHandling;
using SoldeLor.Cancellation;
using System;

namespace IO.filesystem.Watcher
{
    /// <summary>
    /// Forwards a watcher's lifecycle and error events at once, but holds path changes in a delay
    /// queue and raises them as one batch after the delay.
    /// </summary>
    public class FilesystemEventDispatcher : Cancellable
    {
        #region Fields

        private bool disposed = false;
        private IFilesystemWatcher watcher;
        private FSDelayedQueueComponent<IFilesystemEvent> pathsDelay;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Dispatches <see cref="FilesystemEvent"/>'s of the given <see cref="IFilesystemWatcher"/> delayed <paramref name="delaySeconds"/> with the current paths
        /// that are inside the watcher queue.
        /// </summary>
        /// <param name="watcher">The <see cref="IFilesystemWatcher"/> to listen to.</param>
        /// <param name="delaySeconds">The amount of seconds to wait between <see cref="FilesystemEvent"/>'s.</param>
        public FilesystemEventDispatcher(IFilesystemWatcher watcher, double delaySeconds)
        {
            this.watcher = watcher;
            // The queue drops sync-tool temporary and marker files before they are ever queued.
            pathsDelay = new FSDelayedQueueComponent<IFilesystemEvent>()
            {
                ProcessChangesDelay = delaySeconds
            };
            // Subscribing in the constructor means events are forwarded as soon as the object
            // exists; Dispose undoes it.
            Subscribe();
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Is raised the <see cref="IFilesystemWatcher"/> is started.
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Is raised the <see cref="IFilesystemWatcher"/> is pauzed.
        /// </summary>
        public event EventHandler Pauzed;

        /// <summary>
        /// Is raised the <see cref="IFilesystemWatcher"/> is stopped.
        /// </summary>
        public event EventHandler Stopped;

        /// <summary>
        /// is raised with a <see cref="ErrorEventArgs"/> the <see cref="IFilesystemWatcher"/> occurs an <see cref="Exception"/>.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// is raised with an <see cref="FSChangeEventArgs"/> the <see cref="IFilesystemWatcher"/> has <see cref="FilesystemEvent.EventType">FilesystemEvents</see>. The thrown <see cref="FilesystemEvent">FilesystemsEvent's</see>
        /// are delayed. If in that timeframe the <see cref="IFilesystemWatcher.PathsChanged"/> is thrown again, the <see cref="Delay.DelayedQueueComponent{T}.delayTimer"/> is reset.
        /// </summary>
        public event EventHandler<FSChangeEventArgs> PathsChanged;

        #endregion Events

        #region IDisposable

        ~FilesystemEventDispatcher()
        {
            Dispose(false);
        }

        /// <summary>
        /// Managed teardown runs only when disposing, because the finalizer must not touch the
        /// watcher or the queue, which may already be finalized.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                // Unsubscribe before disposing the queue so that no late watcher event reaches a
                // disposed queue.
                Unsubscribe();
                pathsDelay.Dispose();
            }
            // The flag makes a second Dispose call a no-op.
            disposed = true;
            base.Dispose(disposing);
        }

        #endregion IDisposable

        #region Methods

        /// <summary>
        /// <see cref="Flushed"/> and stop the <see cref="Delay.DelayedQueueComponent{T}.delayTimer"/> and notify the subscribers all
        /// awaiting <see cref="FilesystemEvent">FilesystemEvents</see> have been raised.
        /// </summary>
        public void Flush()
        {
            pathsDelay.Flush();
        }

        #endregion Methods

        #region Private

        private void Subscribe()
        {
            watcher.PathsChanged += OnPathsChanged;
            watcher.Started += OnStart;
            watcher.Stopped += OnStop;
            watcher.Pauzed += OnPauze;
            watcher.Error += OnError;

            pathsDelay.DelayElapsed += OnDelayElapsed;
        }

        private void Unsubscribe()
        {
            watcher.PathsChanged -= OnPathsChanged;
            watcher.Started -= OnStart;
            watcher.Stopped -= OnStop;
            watcher.Pauzed -= OnPauze;
            watcher.Error -= OnError;

            pathsDelay.DelayElapsed -= OnDelayElapsed;
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        private void OnStart(object sender, EventArgs e)
        {
            Started?.Invoke(this, e);
        }
        private void OnStop(object sender, EventArgs e)
        {
            Stopped?.Invoke(this, e);
        }
        private void OnPauze(object sender, EventArgs e)
        {
            Pauzed?.Invoke(this, e);
        }

        private void OnDelayElapsed(object sender, Utils.Delay.DelayedQueueChangedEventArgs<IFilesystemEvent> e)
        {
            // One PathsChanged per elapsed delay, carrying every change gathered since the last
            // batch.
            PathsChanged?.Invoke(this, new FSChangeEventArgs(e.Changes));
        }

        private void OnPathsChanged(object sender, FSChangeEventArgs e)
        {
            // Each change is queued on its own so the queue can filter it and restart the delay.
            foreach (IFilesystemEvent fsEvent in e.Changes)
            {
                pathsDelay.AddChange(fsEvent);
            }
        }

        /// <summary>
        /// Cancellation is confirmed only after the pending batch has been flushed to subscribers.
        /// </summary>
        protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
        {
            try
            {
                // The handler subscribes before Flush is called, so a flush that completes at once
                // still confirms. It removes itself, so handlers do not pile up over cancels.
                EventHandler onFlushed = null;
                onFlushed = (object o, EventArgs e) =>
                {
                    pathsDelay.Flushed -= onFlushed;
                    confirmCancel?.Confirm();
                    // Clearing the reference makes later Flushed events skip confirming a second
                    // time.
                    confirmCancel = null;
                };
                pathsDelay.Flushed += onFlushed;
                Flush();
            }
            catch (Exception)
            {
                // If subscribing or flushing throws, cancellation is still confirmed before the
                // exception goes up.
                confirmCancel.Confirm();
                throw;
            }
        }

        #endregion Private
    }
}
