using System;
using System.Net;

namespace SSLTcpLib.Server
{
    /// <summary>
    /// A listener; each accepted session is raised through ClientConnected.
    /// </summary>
    public interface IServerConnection
    {
        event ConnectionHandler ClientConnected;

        event EventHandler started;

        event EventHandler StateChanged;

        void Start(IPAddress pIPAddress, int pPort, int pKeepAliveSeconds);

        void Stop();
    }
}
