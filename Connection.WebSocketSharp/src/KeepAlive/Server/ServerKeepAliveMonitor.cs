using Connection.WebSocketSharp.Client;
using SSLTcpLib.Client;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Timers;

namespace Connection.WebSocketSharp.KeepAlive.Server
{
    internal class ServerKeepAliveMonitor : IDisposable, IServerKeepAliveMonitor
    {
        private Timer keepAliveTimer;
        private bool disposed = false;
        public event EventHandler<KeepAliveTimeOut> TimeoutReceived;

        private readonly ConcurrentDictionary<Guid, SyncConnectionExpiration> expirations = new ConcurrentDictionary<Guid, SyncConnectionExpiration>();

        public ServerKeepAliveMonitor(TimeSpan elapseInterval, TimeSpan expirationInterval)
        {
            // The interval is static, so each new monitor changes expiry for all tracked clients,
            // including other monitors'.
            SyncConnectionExpiration.ExpirationInterval = expirationInterval;
            this.keepAliveTimer = new Timer();
            // Ticks repeat until Stop.
            this.keepAliveTimer.AutoReset = true;
            this.keepAliveTimer.Interval = elapseInterval.TotalMilliseconds;
            this.keepAliveTimer.Elapsed += this.OnTimerElapsed;
        }

        /// <summary>
        /// A known ID is not added again, so the disconnected handler is attached once per ID. The
        /// first tracked client starts the timer.
        /// </summary>
        public void AddConnection(IWebSocketSharpClientConnection client)
        {
            //Keeps track of clients connected to our server.

            if (!this.expirations.ContainsKey(client.ID) && this.expirations.TryAdd(client.ID, new SyncConnectionExpiration(client)))
            {
                client.disconnected += Client_disconnected;
            }

            if (this.expirations.IsEmpty == false && this.keepAliveTimer.Enabled == false)
            {
                this.Start();
            }

        }

        private void Client_disconnected(SSLTcpLib.Client.IClientConnection pClient, String pReason)
        {
            this.RemoveConnection(pClient);

        }

        /// <summary>
        /// Removing the last client stops the timer; the next AddConnection starts it again. After
        /// Dispose the timer is gone, and clients that disconnect then are only removed.
        /// </summary>
        private void RemoveConnection(SSLTcpLib.Client.IClientConnection client)
        {
            this.expirations.TryRemove(client.ID, out _);
            if (this.expirations.IsEmpty == true && this.keepAliveTimer?.Enabled == true)
            {
                this.Stop();
            }
        }

        public void Reset()
        {
            try
            {
                this.Stop();
                this.Start();
            }
            catch (Exception) { }
        }

        public void Start()
        {
            this.keepAliveTimer?.Start();
        }

        public void Stop()
        {
            this.keepAliveTimer?.Stop();
        }

        public void KeepClientAlive(IWebSocketSharpClientConnection client)
        {
            this.KeepClientAlive(client.ID);
        }

        /// <summary>
        /// Moves the client's last alive signal to now; unknown IDs are ignored.
        /// </summary>
        public void KeepClientAlive(Guid id)
        {
            //We want to keep track of active clients

            if (this.expirations.TryGetValue(id, out SyncConnectionExpiration objExpiration))
            {
                objExpiration.Update();
            }

        }

        /// <summary>
        /// Expired means all three hold, checked in order with short-circuit: the interval has
        /// passed, there is no recent activity, and the ping fails. A successful ping does not
        /// update the last signal, so that client is pinged again on the next tick.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Local time, matching SyncConnectionExpiration, so both sides of the comparison
            // agree.
            DateTime now = DateTime.Now;

            // collect the expired client(s)
            var expiredClients = this.expirations
                .Select(kv => kv.Value)
                .Where(x =>
                    //Check whether the expiration interval has passed since the last alive signal
                    x.HasExpired(now) && 
                    //Check whether there is recent activity from the client
                    x.Client.IsAlive() == false &&
                    //Check whether client is unresponsive to our ping
                    x.Client.Ping() == false //Exec ping to client
                    )
                .Select(x => x.Client)
                .ToList();

            // No event is raised on ticks where nothing expired.
            if (expiredClients.Count > 0)
            {
                this.TimeoutReceived?.Invoke(this, new KeepAliveTimeOut(expiredClients));
            }
        }
    



        #region IDispose implementation

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ServerKeepAliveMonitor()
        {
            // Finalizer calls Dispose(false)  
            this.Dispose(false);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)  
        protected virtual void Dispose(bool disposing)
        {
            // Tracked clients are cleared on every call, even from the finalizer or after
            // disposal; their disconnected handlers stay attached.
            this.expirations.Clear();
            if (this.disposed)
            {
                return; // If disposed already return  
            }

            if (disposing)
            {
                if (this.keepAliveTimer == null)
                {
                    return;
                }

                try
                {
                    this.keepAliveTimer.Stop();
                    this.keepAliveTimer.Dispose();
                    this.keepAliveTimer = null;
                }
                catch { }
            }

            // Note that this is not thread safe.  
            // Another thread could start disposing the object  
            // after the managed resources are disposed,  
            // but before disposed = true is ever reached.  
            this.disposed = true;
        }

        #endregion IDispose implementation
    }
}
