/*
 * Converts the library's proxy settings into WebSocketSharp proxy settings for OutClient.
 */
using SSLTcpLib.Proxy;
using System;
using WebSocketSharp;

namespace Connection.WebSocketSharp
{
    internal static class ProxySettingsExtensions
    {
        public static global::WebSocketSharp.ProxySettings GetWebSocketSharpProxySettings(this SSLTcpLib.Proxy.ProxySettings pProxySettings)
        {
            // Enums are matched by member name; a name with no match leaves the default value,
            // since TryParse's result is ignored.
            Enum.TryParse( pProxySettings.Method.ToString(), out global::WebSocketSharp.ProxyMethods method);
            Enum.TryParse( pProxySettings.AuthMethod.ToString(), out global::WebSocketSharp.ProxyAuthMethod authMethod);
            // Host, port and credentials are copied as they are, without checks.
            return new global::WebSocketSharp.ProxySettings(
                pProxySettings.Host,
                pProxySettings.Port,
                pProxySettings.User, 
                pProxySettings.Password, 
                method, 
                authMethod);
        }
    }
}
