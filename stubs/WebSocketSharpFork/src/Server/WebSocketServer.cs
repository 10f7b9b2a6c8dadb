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
