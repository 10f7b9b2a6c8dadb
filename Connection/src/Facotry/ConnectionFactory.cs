/*
 * Opens a sync client over a new transport and turns the transport's connected and disconnected
 * events into one awaited outcome, bounded by a timeout. Client info and proxy settings come from
 * optional providers, and a null provider passes null on. Only a reported connect leads on to
 * sending the client info and returning the client. A disconnect or a timeout closes the client
 * and throws ClientDisconnectedException.
 */
using System;
using System.Threading.Tasks;
using Connection.Providers;
using Messaging.Client;
using SoldeLor.Messaging;
using SSLTcpLib.Client;

namespace Connection.Facotry
{
    public interface IConnectionFactory
    {
        /// <summary>
        /// Opens a message connection to host:port over the transport set in
        /// SSLTcpLib.ConnectionFactory; throws ClientDisconnectedException when it does not open
        /// within the timeout.
        /// </summary>
        Task<ISyncClient> Connect(string pHostName, int pPort, bool pSecure, int pKeepAliveSeconds, double pTimeoutInSeconds);
    }

    public class ConnectionFactory : IConnectionFactory
    {
        private readonly IClientInfoProvider clientInfoProvider;
        private readonly IProxySettingsProvider proxySettingsProvider;

        public ConnectionFactory(IClientInfoProvider pClientInfoProvider, IProxySettingsProvider pProxySettingsProvider)
        {
            this.clientInfoProvider = pClientInfoProvider;
            this.proxySettingsProvider = pProxySettingsProvider;
        }

        public async Task<ISyncClient> Connect(string pHostName, int pPort, bool pSecure, int pKeepAliveSeconds, double pTimeoutInSeconds)
        {
            ClientInfo clientInfo = this.clientInfoProvider?.GetClientInfoSettings();
            IClientConnection transport = SSLTcpLib.ConnectionFactory.GetClient();
            var client = new SyncClient(transport, clientInfo);

            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // transport's event thread. A null result means connected, and a string carries the
            // failure reason.
            var opened = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            SSLTcpLib.ConnectionHandler onConnected = c => opened.TrySetResult(null);
            // TrySetResult lets whichever event fires first decide, and later calls are ignored. A
            // disconnect with a null reason still yields a non-null failure.
            SSLTcpLib.DisconnectedEventHandler onDisconnected = (c, reason) => opened.TrySetResult(reason ?? "disconnected");
            transport.connected += onConnected;
            transport.disconnected += onDisconnected;
            try
            {
                // The handlers are attached before Connect so that an event raised during or right
                // after the call is not missed.
                transport.Connect(pHostName, pPort, this.proxySettingsProvider?.GetProxySettings(), pSecure, pKeepAliveSeconds);
                // If the connect wins, the delay task is not cancelled and simply runs out. For
                // example, pTimeoutInSeconds 60 waits at most one minute for an event.
                Task finished = await Task.WhenAny(opened.Task, Task.Delay(TimeSpan.FromSeconds(pTimeoutInSeconds))).ConfigureAwait(false);
                // If the delay finished first, a timeout text is built. Otherwise the source's
                // result is used: null for connected, or the disconnect reason.
                string failure = finished == opened.Task ? opened.Task.Result : "no connection within " + pTimeoutInSeconds + " s";
                if (failure != null)
                {
                    client.Close();
                    throw new ClientDisconnectedException(pHostName, clientInfo, "Connecting to " + pHostName + ":" + pPort + " failed: " + failure);
                }
            }
            finally
            {
                // Detached in every case, success or throw, so later transport drops are not
                // routed into this finished attempt.
                transport.connected -= onConnected;
                transport.disconnected -= onDisconnected;
            }

            // Sent only after a successful connect and after the handlers are removed.
            client.SendClientInfo();
            return client;
        }
    }
}
