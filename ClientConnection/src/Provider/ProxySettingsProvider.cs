/*
 * Reports no proxy settings: GetProxySettings always returns null.
 */
namespace ClientConnection.Provider
{
  using SSLTcpLib.Proxy;

  public class ProxySettingsProvider : Connection.Providers.ProxySettingsProvider
  {
    public override ProxySettings GetProxySettings()
    {
      return null;
    }
  }
}
