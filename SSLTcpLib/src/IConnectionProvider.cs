namespace SSLTcpLib
{
    /// <summary>
    /// A transport: hands out its bandwidth manager, outbound clients and servers.
    /// </summary>
    public interface IConnectionProvider
    {
        Bandwidth.IBandwidthManager GetBandWidthManager();

        Client.IClientConnection GetClient();

        Server.IServerConnection GetServer();
    }
}
