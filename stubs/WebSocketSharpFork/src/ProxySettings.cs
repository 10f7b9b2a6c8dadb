// Stand-in for the websocket-sharp fork's proxy settings (the served library takes a URL).
namespace WebSocketSharp
{
    public enum ProxyMethods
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

    public class ProxySettings
    {
        public ProxySettings(string host, int port, string user, string password, ProxyMethods method, ProxyAuthMethod authMethod)
        {
            Host = host;
            Port = port;
            User = user;
            Password = password;
            Method = method;
            AuthMethod = authMethod;
        }

        public string Host { get; private set; }
        public int Port { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public ProxyMethods Method { get; private set; }
        public ProxyAuthMethod AuthMethod { get; private set; }
    }
}
