/*
 * Wraps another IWebSocketSharpClientConnection and forwards every call and event to it unchanged.
 * Events are re-raised with the inner connection as sender, not this wrapper, so handlers see the
 * wrapped object.
 */
using System;
using WebSocketSharp;
using SSLTcpLib;
using SSLTcpLib.Proxy;
using SSLTcpLib.Client;

namespace Connection.WebSocketSharp.Client
{
    //This class represents a connection TO the local server (built into this module)
    internal class KeepAliveInClient : IWebSocketSharpClientConnection
    {

        /// <summary>
        /// Set once in the constructor; every member relies on it being non-null.
        /// </summary>
        private readonly IWebSocketSharpClientConnection Client;

        public Guid ID => this.Client.ID;

        public System.Net.IPAddress IP => this.Client.IP;

        public event ConnectionHandler connected;
        public event ConnectionError error;
        public event DisconnectedEventHandler disconnected;
        public event DataTransfer dataReceived;

        /// <summary>
        /// Subscribing here means events raised before construction are never seen.
        /// </summary>
        public KeepAliveInClient(IWebSocketSharpClientConnection pClient)
        {
            this.Client = pClient;
            this.Client.connected += Client_connected;
            this.Client.disconnected += Client_disconnected;
            this.Client.error += Client_error;
            this.Client.dataReceived += Client_dataReceived;
        }

        private void Client_connected(IClientConnection pClient)
        {
            this.connected?.Invoke(pClient);
        }

        private void Client_dataReceived(IClientConnection pClient, byte[] pData)
        {
            this.dataReceived?.Invoke(pClient, pData);
        }

        private void Client_error(IClientConnection pClient, IErrorEventArgs e)
        {
            this.error?.Invoke(pClient, e);
        }

        /// <summary>
        /// On disconnect the connected, disconnected and error handlers are detached before the
        /// event is passed on, so a second disconnect from the same inner connection is not
        /// forwarded.
        /// </summary>
        private void Client_disconnected(IClientConnection pClient, String pReason)
        {
            this.Client.connected -= Client_connected;
            this.Client.disconnected -= Client_disconnected;
            this.Client.error -= Client_error;
            this.disconnected?.Invoke(pClient, pReason);
        }

        public void Close()
        {
            this.Client.Close();
        }

        public void Connect(String pHostname, Int32 pPort, SSLTcpLib.Proxy.ProxySettings pProxySettings, Boolean pSecure, Int32 pKeepAliveSeconds)
        {
            this.Client.Connect(pHostname, pPort, pProxySettings, pSecure, pKeepAliveSeconds);
        }

        public ConnectionStatus GetStatus()
        {
            return this.Client.GetStatus();
        }

        public Boolean IsAlive()
        {
            return this.Client.IsAlive();
        }

        public bool Ping()
        {
            return this.Client.Ping();
        }

        public void Send(Byte[] data)
        {
            this.Client.Send(data);
        }
    }

}
