/*
 * Event data carrying the connections that one server keep-alive check found unresponsive.
 */
using Connection.WebSocketSharp.Client;
using System;
using System.Collections.Generic;

namespace Connection.WebSocketSharp.KeepAlive
{
    internal class KeepAliveTimeOut : EventArgs
    {
        /// <summary>
        /// Holds the list passed in; it is not copied.
        /// </summary>
        public List<IWebSocketSharpClientConnection> ExpiredClients { get; private set; }
        public KeepAliveTimeOut(List<IWebSocketSharpClientConnection> expiredClients)
        {
            this.ExpiredClients = expiredClients;
        }
    }
}
