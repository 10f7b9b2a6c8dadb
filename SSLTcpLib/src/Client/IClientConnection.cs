using System;
using System.Net;

namespace SSLTcpLib.Client
{
    /// <summary>
    /// One connection carrying whole binary messages: outbound after Connect, or a session a
    /// server accepted.
    /// </summary>
    public interface IClientConnection
    {
        Guid ID { get; }

        IPAddress IP { get; }

        event ConnectionHandler connected;

        event DisconnectedEventHandler disconnected;

        event DataTransfer dataReceived;

        event ConnectionError error;

        void Send(byte[] pData);

        ConnectionStatus GetStatus();

        void Connect(string pHostname, int pPort, Proxy.ProxySettings pProxySettings, bool pSecure, int pKeepAliveSeconds);

        void Close();
    }
}
