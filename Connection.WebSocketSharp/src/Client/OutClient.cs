/*
 * Outgoing WebSocket connection to a remote host, built on a WebSocketSharp WebSocket. Connect
 * creates the socket, wires its events and starts an asynchronous connect; OnOpen then starts a
 * one-shot keep-alive monitor. Sends and received binary frames restart that monitor; when it
 * times out, a background task pings the peer if no recent activity was seen, then rearms it. A
 * CancellationTokenSource shared by Close, OnError and OnClose marks the connection as closing, so
 * the monitor is torn down and disconnected reported without repeated socket closes.
 */
using Connection.WebSocketSharp.KeepAlive.Client;
using System;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Bandwidth;
using System.Net;
using SSLTcpLib;
using SSLTcpLib.Proxy;

namespace Connection.WebSocketSharp.Client
{
    //This class represents a connection TO an external IP (TCP) address
    internal class OutClient : IWebSocketSharpClientConnection
    {
        private ClientKeepAliveMonitor _objKeepAliveMonitor;
        /// <summary>
        /// Set while a timeout check runs on a background task, so a second timeout does not start
        /// another check.
        /// </summary>
        private bool _blnProcessingKeepAlive = false;

        /// <summary>
        /// Null until Connect runs; GetStatus, Send, Ping and IsAlive read it directly.
        /// </summary>
        private WebSocket Connection;

        private readonly object CloseLock = new object();
        private CancellationToken CancellationToken;
        private CancellationTokenSource CancellationSource;

        /// <summary>
        /// A new Guid is produced on each read.
        /// </summary>
        public Guid ID => Guid.NewGuid();

        /// <summary>
        /// Always reports the loopback address, whatever host was dialed.
        /// </summary>
        public System.Net.IPAddress IP => IPAddress.Loopback;


        public event ConnectionHandler connected;
        public event DisconnectedEventHandler disconnected;
        public event DataTransfer dataReceived;
        public event ConnectionError error;

        public SSLTcpLib.ConnectionStatus GetStatus()
        {
            if (this.Connection.ReadyState == WebSocketState.Open)
            {
                return SSLTcpLib.ConnectionStatus.Connected;
            }
            else
            {
                return SSLTcpLib.ConnectionStatus.Disconnected;
            }
        }

        public bool IsAlive()
        {
            return this.Connection.CheckConnectionActivity();
        }

        /// <summary>
        /// The send is queued without waiting; restarting the timer counts outgoing traffic as
        /// activity.
        /// </summary>
        public void Send(Byte[] pData)
        {
            this.Connection.SendAsync(pData, null);
            this.ResetTimer();
        }

        /// <summary>
        /// The cancellation is set before the socket is closed, so the OnError and OnClose handlers
        /// that this close triggers see the connection as already closing.
        /// </summary>
        public void Close()
        {
            lock (CloseLock)
            {
                //I think if the cancellationtoken has been cancelled, then the connection is already/currently closing or closed.
                if (CancellationSource != null && !CancellationToken.IsCancellationRequested)
                {
                    CancellationSource.Cancel();
                    if (_objKeepAliveMonitor != null)
                    {
                        _objKeepAliveMonitor.Dispose();
                        _objKeepAliveMonitor = null;
                    }
                    this.Connection.Close();   
                }
            }
        }

        public bool Ping()
        {
            return this.Connection.Ping();
        }

        public void Connect(String pHostname, Int32 pPort, SSLTcpLib.Proxy.ProxySettings pProxySettings, Boolean pSecure, Int32 pKeepAliveSeconds = 30)
        {
            this.CancellationSource?.Dispose();
            this.CancellationSource = new CancellationTokenSource();
            this.CancellationToken = this.CancellationSource.Token;
            //Start opening the connection

            this.Connection = new WebSocket($"{(pSecure ? $"wss" : $"ws")}://{pHostname}:{pPort}/");

            // This flag lives in the shared BandwidthConfig, so it is switched on for the whole
            // process.
            global::WebSocketSharp.Bandwidth.BandwidthConfig.Instance.MonitoringEnabled = true;
            if (pProxySettings != null)
            {
                this.Connection.SetProxy(pProxySettings.GetWebSocketSharpProxySettings());
            }

            // The monitor is started before connected is raised, so a listener that sends at once
            // already resets a running timer.
            this.Connection.OnOpen += (object sender, EventArgs e) =>
            {

                //Setup keep-alive-monitor
                this.StartKeepAliveMonitor(pKeepAliveSeconds);
                connected?.Invoke(this);

            };

            this.Connection.OnMessage += (object sender, MessageEventArgs e) =>
            {
                this.HandleMessageEvent(sender as WebSocket, e);
            };
            // The socket is closed first; if the token was not yet cancelled, this handler cancels
            // it and reports the error text itself.
            this.Connection.OnError += (object sender, global::WebSocketSharp.ErrorEventArgs ex) =>
            {
                this.Connection.Close();
                // Once the token is cancelled, OnClose (raised by this Close or before it) tells
                // the listeners.
                if (this.CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                this.CancellationSource.Cancel();

                // With an error, the reason reads ": message", then the inner exception message
                // and stack trace on new lines; with null args it is empty.
                String ExceptionMessage = ex != null ? $": {ex.Message}\n{ex.Exception?.Message}\n{ex.Exception?.StackTrace}" : ($"");
                this.disconnected?.Invoke(this, $"SSLTcpClient raised onError{ExceptionMessage}");
            };


            // Cancelling here makes any later Close a no-op, so cleanup of the monitor happens
            // here, under the same lock Close uses.
            this.Connection.OnClose += (object sender, CloseEventArgs e) =>
            {
                this.CancellationSource.Cancel();
                // Close skips a cancelled connection, so the keep-alive monitor ends here when the
                // other side or an error closed it.
                lock (CloseLock)
                {
                    _objKeepAliveMonitor?.Dispose();
                    _objKeepAliveMonitor = null;
                }
                    this.disconnected?.Invoke(this, $"SSLTcpClient raised onClose: {e.Reason}");
            };

            // Returns at once; success or failure is reported only through OnOpen, OnError and
            // OnClose.
            this.Connection.ConnectAsync();
        }


        /// <summary>
        /// Only binary frames reach dataReceived and restart the timer; text frames raise nothing
        /// here.
        /// </summary>
        private void HandleMessageEvent(WebSocket connection, MessageEventArgs e)
        {
                if (e.IsPing)
                {
                    //We don't want to call reset since the ping may not actually be from the other party, but rather
                    //is part of a http handshake to prepare a game or other ws connection..
                }
                else if (e.IsBinary)
                {
                    this.ResetKeepAliveTimer();

                    this.dataReceived?.Invoke(this, e.RawData);
                }
        }

        /// <summary>
        /// Seconds become milliseconds, e.g. the default 30 gives a 30000 ms one-shot timer.
        /// </summary>
        private void StartKeepAliveMonitor(Int32 pKeepAliveSeconds)
        {
            try
            {
                this._objKeepAliveMonitor?.Dispose();
                this._objKeepAliveMonitor = new ClientKeepAliveMonitor((pKeepAliveSeconds * 1000));
                this._objKeepAliveMonitor.TimeoutReceived += ((object sender, EventArgs e) =>
                    {

                        if (this._blnProcessingKeepAlive == false)
                        {
                            this._blnProcessingKeepAlive = true;

                            // The timer is stopped while the check runs; Reset below rearms it
                            // only if the check does not throw.
                            this._objKeepAliveMonitor.Stop();
                            Task.Run(() =>
                            {
                                try
                                {

                                    // A ping is sent only when the socket reports no recent
                                    // activity; its result is not used.
                                    if (this.IsAlive() == false)
                                    {
                                        this.Ping();
                                    }

                                    // Restarting the one-shot timer schedules the next check a
                                    // full interval later.
                                    this._objKeepAliveMonitor.Reset();


                                }
                                catch (NullReferenceException)
                                {
                                    //This exception happens during a connection activity/ping check where the client is already fully closed.
                                    this.disconnected?.Invoke(this, $"NullRef exception during KeepAlive connection activity/ping check: client was already closed.");
                                    // A failed check reports disconnected and closes; Close then
                                    // disposes the monitor and skips anything already cancelled.
                                    this.Close();
                                }
                                catch (Exception exception)
                                {
                                    this.disconnected?.Invoke(this, $"Exception when sending ping: {exception.Message}");
                                    this.Close();

                                }
                                finally
                                {
                                    this._blnProcessingKeepAlive = false;
                                }
                            });
                        }
                    });
                this._objKeepAliveMonitor.Start();
            }
            catch (Exception ex)
            {
                // If the monitor cannot be built or started, the connection is reported
                // disconnected and closed instead of running unmonitored.
                this.disconnected?.Invoke(this, $"Failed to start keepalive monitor for {this.ID} ({ex.Message}) closing connection...");
                this.Close();
            }
        }

        /// <summary>
        /// No-op before the monitor exists or after it is disposed.
        /// </summary>
        protected void ResetTimer()
        {
            this._objKeepAliveMonitor?.Reset();
        }

        protected void ResetKeepAliveTimer()
        {
            this.ResetTimer();
        }
    }
}
