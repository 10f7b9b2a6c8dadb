/*
 * Server-side end of one WebSocket session, created by WebSocketSharp for each connection to the
 * local server and adapted to the library's client connection interface. OnOpen prepares a
 * cancellation token and announces the session through a static event. OnMessage turns text and
 * binary frames into byte arrays for dataReceived. Close uses the token so the socket is closed
 * only once.
 */
using System;
using System.Text;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Connection.WebSocketSharp.Client
{
    /// <summary>
    /// Adds ping and activity checks, which the keep-alive monitors use, to the plain client
    /// connection contract.
    /// </summary>
    internal interface IWebSocketSharpClientConnection : SSLTcpLib.Client.IClientConnection
    {
        bool Ping();

        bool IsAlive();
    }

    //This class represents a connection TO the local server (built into this module)
    internal class InClient : WebSocketBehavior, IWebSocketSharpClientConnection
    {
        /// <summary>
        /// Static, so every InClient in the process raises it to every subscriber; Server uses it
        /// to learn of new sessions.
        /// </summary>
        public static event EventHandler clientConnected;

        private readonly object CloseLock = new object();
        private CancellationToken CancellationToken;
        private CancellationTokenSource CancellationSource;

        /// <summary>
        /// Fixed when the instance is created, so it can key the server monitor's table for the
        /// whole session.
        /// </summary>
        public Guid ID { get; } = Guid.NewGuid();

        public System.Net.IPAddress IP => this.Context.UserEndPoint.Address;

        public event SSLTcpLib.ConnectionError error;
        public event SSLTcpLib.DisconnectedEventHandler disconnected;
        public event SSLTcpLib.DataTransfer dataReceived;
        public event SSLTcpLib.ConnectionHandler connected;

        /// <summary>
        /// The token source is created here, so Close does nothing until the session has opened.
        /// </summary>
        protected override void OnOpen()
        {
            base.OnOpen();
            CancellationSource?.Dispose();
            CancellationSource = new CancellationTokenSource();
            CancellationToken = CancellationSource.Token;
            InClient.clientConnected?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnError(ErrorEventArgs e)
        {
            base.OnError(e);
            this.error?.Invoke(this, new SSLTcpLib.ErrorEventArgs(e.Exception, e.Message));
        }

        /// <summary>
        /// Text is re-encoded as UTF-8 bytes, so listeners always receive byte arrays; ping frames
        /// are dropped, and any other frame kind raises nothing.
        /// </summary>
        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText)
            {
                byte[] data = Encoding.UTF8.GetBytes(e.Data);
                this.dataReceived?.Invoke(this, data);
            }
            else if (e.IsPing) { }
            else if (e.IsBinary)
            {
                this.dataReceived?.Invoke(this, e.RawData);
            }

        }

        /// <summary>
        /// Only raises disconnected; the token is not cancelled here.
        /// </summary>
        protected override void OnClose(CloseEventArgs e)
        {
            base.OnClose(e);
            disconnected?.Invoke(this, e.Reason);
        }

        public void Send(byte[] pData)
        {
            base.Send(pData);
        }

        public SSLTcpLib.ConnectionStatus GetStatus()
        {
            if (this.ConnectionState == WebSocketState.Open)
            {
                return SSLTcpLib.ConnectionStatus.Connected;
            }
            return SSLTcpLib.ConnectionStatus.Disconnected;
        }

        public bool IsAlive() => this.Context.WebSocket.CheckConnectionActivity();

        /// <summary>
        /// Sessions of this type are accepted by the server, never dialed, so Connect always
        /// throws.
        /// </summary>
        public void Connect(String pHostname, Int32 pPort, SSLTcpLib.Proxy.ProxySettings pProxySettings, Boolean pSecure, Int32 pKeepAliveSeconds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The lock with the cancellation check makes Close run once: the first call cancels, and
        /// any later or concurrent call finds the token cancelled and skips base.Close.
        /// </summary>
        public void Close()
        {
            lock (CloseLock)
            {
                //I think if the cancellationtoken has been cancelled, then the connection is already/currently closing or closed.
                if (CancellationSource != null && !CancellationToken.IsCancellationRequested)
                {
                    CancellationSource.Cancel();
                    base.Close();
                }
            }
        }

        public bool Ping() => this.Context.WebSocket.Ping();

        /// <summary>
        /// Reads the process-wide controlled rates, so every connection returns the same pair.
        /// </summary>
        public (long Download, long Upload) GetBandwidthLimit()
        {
            return
            (
                global::WebSocketSharp.Bandwidth.BandwidthView.Instance.ControlledDownloadBytesPerSecond,
                global::WebSocketSharp.Bandwidth.BandwidthView.Instance.ControlledUploadBytesPerSecond
            );
        }
    }

}
