/*
 * Handler signatures for connection events. Each receives the connection concerned, plus a reason,
 * the received bytes or the error details.
 */
using SSLTcpLib.Client;

namespace SSLTcpLib
{
    public delegate void ConnectionHandler(IClientConnection pClient);

    public delegate void DisconnectedEventHandler(IClientConnection pClient, string pReason);

    public delegate void DataTransfer(IClientConnection pClient, byte[] pData);

    public delegate void ConnectionError(IClientConnection pClient, IErrorEventArgs e);
}
