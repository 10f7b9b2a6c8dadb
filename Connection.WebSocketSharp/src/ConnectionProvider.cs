/*
 * Factory handing out this module's implementations; each call returns a new, unshared instance.
 */
namespace Connection.WebSocketSharp
{
    public class ConnectionProvider : SSLTcpLib.IConnectionProvider
    {
        public SSLTcpLib.Bandwidth.IBandwidthManager GetBandWidthManager()
        {
            return new Bandwidth.BandwidthManager();
        }

        public SSLTcpLib.Client.IClientConnection GetClient()
        {
            return new Client.OutClient();
            
        }

        public SSLTcpLib.Server.IServerConnection GetServer()
        {
            return new Server();
        }
    }
}
