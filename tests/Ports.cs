using System.Net;
using System.Net.Sockets;

namespace SoldeLor.Tests
{
    internal static class Ports
    {
        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on now.
        /// </summary>
        public static int Free()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
