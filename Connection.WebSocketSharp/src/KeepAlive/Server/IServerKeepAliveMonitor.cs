/*
 * Contract for the server-side monitor that tracks connected clients and reports those gone
 * silent.
 */
using Connection.WebSocketSharp.Client;
using System;

namespace Connection.WebSocketSharp.KeepAlive.Server
{
    internal interface IServerKeepAliveMonitor
    {
        event EventHandler<KeepAliveTimeOut> TimeoutReceived;
        void AddConnection(IWebSocketSharpClientConnection client);
        void Dispose();
        /// <summary>
        /// Refreshing an unknown id does nothing.
        /// </summary>
        void KeepClientAlive(Guid id);
        void KeepClientAlive(IWebSocketSharpClientConnection client);
        void Reset();
        void Start();
        void Stop();
    }
}
