using System;

namespace SSLTcpLib
{
    /// <summary>
    /// Process-wide choice of the transport. SetConnection is called once at start-up; the getters
    /// then hand out what the chosen provider makes.
    /// </summary>
    public static class ConnectionFactory
    {
        private static IConnectionProvider provider;

        public static void SetConnection<T>() where T : IConnectionProvider, new()
        {
            provider = new T();
        }

        public static Bandwidth.IBandwidthManager GetBandwidthManager() => Provider.GetBandWidthManager();

        public static Client.IClientConnection GetClient() => Provider.GetClient();

        public static Server.IServerConnection GetServer() => Provider.GetServer();

        private static IConnectionProvider Provider =>
            provider ?? throw new InvalidOperationException("No connection provider set; call ConnectionFactory.SetConnection<T>() first.");
    }
}
