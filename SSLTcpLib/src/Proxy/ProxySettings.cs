/*
 * The proxy choice passed to IClientConnection.Connect: the proxy kind, how to authenticate with
 * it, and the host, port and credentials to use. All properties are plain settable values with no
 * checks.
 */
namespace SSLTcpLib.Proxy
{
    public enum ProxyMethod
    {
        None,
        Http,
        Socks4,
        Socks5
    }

    public enum ProxyAuthMethod
    {
        None,
        Basic,
        Digest,
        UserPass
    }

    /// <summary>
    /// Proxy to reach the server through.
    /// </summary>
    public class ProxySettings
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public ProxyMethod Method { get; set; }

        public ProxyAuthMethod AuthMethod { get; set; }
    }
}
