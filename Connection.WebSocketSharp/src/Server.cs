/*
 * Local WebSocket server that accepts InClient sessions on one address and port. Start builds the
 * server, creates a keep-alive monitor, subscribes to the static InClient.clientConnected event
 * and begins listening. Each new session is added to the monitor and passed on through
 * ClientConnected. When the monitor reports expired clients, they are closed on a background task.
 * Stop undoes the subscriptions, disposes the monitor and stops the server, so it must follow
 * Start.
 */
using Connection.WebSocketSharp.Client;
using Connection.WebSocketSharp.KeepAlive;
using Connection.WebSocketSharp.KeepAlive.Server;
using SSLTcpLib;
using SSLTcpLib.Server;
using System;
using System.Net;
using System.Threading.Tasks;
using WebSocketSharp.Server;

namespace Connection.WebSocketSharp
{
    internal class Server : IServerConnection
    {
        /// <summary>
        /// Overwritten by every Start; the default applies only before then.
        /// </summary>
        private int KeepAliveSeconds = 300;

        private WebSocketServer _objServer;
        private IServerKeepAliveMonitor KeepAliveMonitor;


        public event ConnectionHandler ClientConnected;

        public event EventHandler started;

        public event EventHandler StateChanged;

        public void Start(IPAddress pIPAddress, int pPort, int pKeepAliveSeconds)
        {
            this.KeepAliveSeconds = pKeepAliveSeconds;
            // The third argument false makes this a plain ws server without TLS.
            this._objServer = new WebSocketServer(pIPAddress, pPort, false);
            //For reverse proxies that forward request headers, such as the Host header, set this to true.
            this._objServer.AllowForwardedRequest = true;

            // WebSocketSharp creates a new InClient for each connection to the root path.
            this._objServer.AddWebSocketService<InClient>("/");
            // The monitor exists before the first client can connect.
            this.StartKeepAliveMonitor();
            // The event is static, so this handler also receives sessions from any other server in
            // the process.
            InClient.clientConnected += InClient_ClientConnected;

            this._objServer.Start();

            // Raised after Start returns, whether or not the server is listening.
            started?.Invoke(this, EventArgs.Empty);

            // StateChanged is forwarded only when the server is listening right after Start.
            if (_objServer.IsListening)
            {
                _objServer.StateChanged += _objServer_StateChanged;
            }
   
        }

        /// <summary>
        /// Unsubscribing from the static event first keeps sessions opening during shutdown from
        /// being added to a monitor that is being disposed.
        /// </summary>
        public void Stop()
        {
            _objServer.StateChanged -= _objServer_StateChanged;
            InClient.clientConnected -= InClient_ClientConnected;
            if (KeepAliveMonitor != null)
            {
                KeepAliveMonitor.Stop();
                KeepAliveMonitor.Dispose();
                KeepAliveMonitor = null;
            }
            _objServer.Stop();
        }

        private void InClient_ClientConnected(object sender, EventArgs e)
        {
            // The sender is the InClient from OnOpen; the monitor subscribes to its disconnected
            // event so closed sessions leave the table.
            this.KeepAliveMonitor.AddConnection(sender as IWebSocketSharpClientConnection);
            this.ClientConnected?.Invoke(sender as IWebSocketSharpClientConnection);
        }

        private void _objServer_StateChanged(object sender, EventArgs e)
        {
            this.StateChanged?.Invoke(this, System.EventArgs.Empty);
        }

        private void StartKeepAliveMonitor()
        {
            // One value serves both as check period and expiry, e.g. 300 gives a check every 300
            // seconds that closes clients silent for over 300 seconds that also show no activity
            // and fail a ping.
            this.KeepAliveMonitor = new ServerKeepAliveMonitor(TimeSpan.FromSeconds(this.KeepAliveSeconds), TimeSpan.FromSeconds(this.KeepAliveSeconds));
            this.KeepAliveMonitor.TimeoutReceived += ((object s, KeepAliveTimeOut e) =>
                {
                    // Closing runs on a background task so the timer thread is not held; each
                    // Close has its own try, so one failure does not stop the rest.
                    Task.Run(() =>
                    {
                        foreach (IWebSocketSharpClientConnection objClient in e.ExpiredClients)
                        {
                            try
                            {
                                objClient.Close();
                            }
                            catch { }
                        }
                    });
                });
        }
    }
}
