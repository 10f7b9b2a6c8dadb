/*
 * One-shot timeout for a client connection: a System.Timers.Timer that fires TimeoutReceived once
 * per Start. Callers rearm it with Reset whenever there is activity, so the event fires only after
 * a full interval with no Reset. Dispose detaches and disposes the timer, after which Start, Stop
 * and Reset do nothing.
 */
using System;
using System.Timers;

namespace Connection.WebSocketSharp.KeepAlive.Client
{
    internal class ClientKeepAliveMonitor : IDisposable, IClientKeepAliveMonitor
    {
        private Timer _objKeepAliveTimer;
        private bool _blnDisposed = false;
        public event EventHandler TimeoutReceived;

        public ClientKeepAliveMonitor(double pTimeOut)
        {
            // The interval is in milliseconds.
            this._objKeepAliveTimer = new Timer(pTimeOut);
            // Without auto-reset the timer fires once per Start; the owner must call Reset or
            // Start to arm it again.
            this._objKeepAliveTimer.AutoReset = false;
            this._objKeepAliveTimer.Elapsed += this._objKeepAliveTimer_Elapsed;
        }

        public void Start()
        {
            if (this._objKeepAliveTimer != null)
            {
                this._objKeepAliveTimer.Start();
            }
        }

        public void Stop()
        {
            if (this._objKeepAliveTimer != null)
            {
                this._objKeepAliveTimer.Stop();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the thread that started the timer.
        /// </summary>
        private void _objKeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.TimeoutReceived?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Stop then Start makes the timer count a full interval again from now; any exception is
        /// swallowed.
        /// </summary>
        public void Reset()
        {
            try
            {
                this.Stop();
                this.Start();
            }
            catch (Exception) { }
        }


        #region IDispose implementation

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ClientKeepAliveMonitor()
        {
            // Finalizer calls Dispose(false)  
            this.Dispose(false);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)  
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose returns here without touching the timer.
            if (this._blnDisposed)
            {
                return; // If disposed already return  
            }

            // From the finalizer only the flag is set; the timer is left alone.
            if (disposing)
            {
                if (this._objKeepAliveTimer == null)
                {
                    return;
                }

                try
                {
                    // The handler is removed first, so an Elapsed already queued raises no
                    // TimeoutReceived after disposal.
                    this._objKeepAliveTimer.Elapsed -= this._objKeepAliveTimer_Elapsed;
                    this._objKeepAliveTimer.Stop();
                    this._objKeepAliveTimer.Dispose();
                    this._objKeepAliveTimer = null;
                }
                catch { }
            }

            // Note that this is not thread safe.  
            // Another thread could start disposing the object  
            // after the managed resources are disposed,  
            // but before disposed = true is ever reached.  
            this._blnDisposed = true;
        }

        #endregion IDispose implementation
    }
}
