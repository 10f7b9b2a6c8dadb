using System.Collections.Generic;
using Connection.Auth;
using Messaging.Client;
using SSLTcpLib.Proxy;

namespace Connection.Providers
{
    public interface IClientInfoProvider
    {
        ClientInfo GetClientInfoSettings();
    }

    public abstract class ClientInfoProvider : IClientInfoProvider
    {
        public abstract ClientInfo GetClientInfoSettings();
    }

    public interface IProxySettingsProvider
    {
        /// <summary>
        /// Null means no proxy.
        /// </summary>
        ProxySettings GetProxySettings();
    }

    public abstract class ProxySettingsProvider : IProxySettingsProvider
    {
        public abstract ProxySettings GetProxySettings();
    }

    /// <summary>
    /// Supplies the accounts a connection authenticates with; read again at every (re)connect.
    /// </summary>
    public abstract class AuthInfoProvider
    {
        /// <summary>
        /// Milliseconds the provider may spend on web requests while gathering credentials.
        /// </summary>
        public int WebRequestTimeOut { get; set; }

        public abstract List<AuthInfo> GetAuthInfo();
    }
}
