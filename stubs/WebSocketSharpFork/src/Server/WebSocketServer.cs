// Stand-in for the websocket-sharp fork's WebSocketServer: the served server plus StateChanged.
extern alias served;

using System;
using System.Net;

namespace WebSocketSharp.Server
{
    public class WebSocketServer : served::WebSocketSharp.Server.WebSocketServer
    {
        /// <summary>
        /// Raised after the server starts or stops listening.
        /// </summary>
        public event EventHandler StateChanged;

        public WebSocketServer(IPAddress address, int port, bool secure) : base(address, port, secure)
        {
            // How long a session's Ping (the library's session sweep, Connection.WebSocketSharp's keep-alive monitor)
            // waits for the pong before the client counts as gone. The served default, 1 s, drops
            // clients that are alive: the thread pool of a service starting a sync job on a busy
            // machine, held by the job's waiting handlers, was seen to run a queued item (such as
            // the read that answers a ping) 5.5 s late.
            this.WaitTime = TimeSpan.FromSeconds(10);
        }

        public new void Start()
        {
            base.Start();
            this.StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public new void Stop()
        {
            base.Stop();
            this.StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
