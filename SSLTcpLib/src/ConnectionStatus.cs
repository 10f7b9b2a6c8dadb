/*
 * States that IClientConnection.GetStatus reports for a connection.
 */
namespace SSLTcpLib
{
    public enum ConnectionStatus
    {
        Connected,
        Disconnected
    }
}
