/*
 * Matches replies to requests through a concurrent map from TaskID to a waiting completion source.
 * Send registers the entry, then serializes and sends the request and returns its task.
 * OnDataReceived removes the entry named by an incoming reply's TaskID and completes it, passes
 * incoming requests to MessageReceived, and takes ClientInfo frames as the new ClientInfo. A
 * reply, the timeout, a failed send or a disconnect can each end a request, and all of them use
 * TryRemove, so only the first one completes it. OnDisconnected does its work once, guarded by the
 * disconnected flag, and fails every request still waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Logging;
using Messaging.Request;
using Messaging.Response;
using Messaging.Serialization;
using Messaging.Subscribe;
using Messaging.UnSubscribe;
using SSLTcpLib;
using SSLTcpLib.Client;

namespace Messaging.Client
{
    /// <summary>
    /// ISyncClient over a transport connection, one message per frame. Used on both sides: the
    /// client wraps its outbound connection (and sends its ClientInfo first), the server wraps each
    /// accepted session.
    /// </summary>
    public class SyncClient : ISyncClient, IDisposable
    {
        public const double DefaultTimeoutInSeconds = 60;

        private static readonly ILog log = LogManager.GetClassLogger(typeof(SyncClient));

        private readonly IClientConnection connection;
        /// <summary>
        /// Holds only the requests still waiting. Whoever removes an entry completes it, so a reply
        /// that arrives after its timeout finds nothing here and goes to Error.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<IResponseMessage>> pending =
            new ConcurrentDictionary<Guid, TaskCompletionSource<IResponseMessage>>();
        /// <summary>
        /// 0 while open and 1 once OnDisconnected has run; it is an int so Interlocked.Exchange can
        /// set it.
        /// </summary>
        private int disconnected;

        public Guid ID { get; } = Guid.NewGuid();

        public ClientInfo ClientInfo { get; private set; }

        public double TimeoutInSeconds { get; set; } = DefaultTimeoutInSeconds;

        /// <summary>
        /// False once OnDisconnected has run, even while the transport still reports Connected.
        /// </summary>
        public bool IsConnected => this.disconnected == 0 && this.connection.GetStatus() == ConnectionStatus.Connected;

        /// <summary>
        /// The transport the messages travel on.
        /// </summary>
        public IClientConnection Connection => this.connection;

        public event MessageReceivedHandler MessageReceived;

        public event SyncClientDisconnectedHandler Disconnected;

        /// <summary>
        /// Raised for a frame that could not be read or a reply nobody waits for.
        /// </summary>
        public event EventHandler<Exception> Error;

        public SyncClient(IClientConnection pConnection, ClientInfo pClientInfo)
        {
            this.connection = pConnection ?? throw new ArgumentNullException(nameof(pConnection));
            this.ClientInfo = pClientInfo;
            // Dispose removes these handlers again.
            this.connection.dataReceived += this.OnDataReceived;
            this.connection.disconnected += this.OnDisconnected;
        }

        /// <summary>
        /// Tells the other side who this client is; the client calls it once the transport is open.
        /// </summary>
        public void SendClientInfo()
        {
            if (this.ClientInfo != null)
            {
                this.connection.Send(MessageSerializer.Serialize(this.ClientInfo));
            }
        }

        public Task<IResponseMessage> Send(IRequestMessage pRequest) => this.Send(pRequest, this.TimeoutInSeconds);

        public async Task<T> Send<T>(IRequestMessage pRequest) where T : class, IResponseMessage
        {
            IResponseMessage response = await this.Send(pRequest).ConfigureAwait(false);
            // The as cast yields null for any other reply type. For example, a request failed by
            // MessageHandler is answered with a plain ResponseMessage carrying
            // InternalServerError, so Send<SyncResponseMessage> throws here.
            return response as T ?? throw new InvalidCastException(
                "Reply to " + pRequest + " is " + response.GetType().Name + ", not " + typeof(T).Name + " (status " + response.Status + ")");
        }

        public Task<IResponseMessage> Subscribe(SubscribeMessage pMessage) => this.Send(pMessage);

        public Task<IResponseMessage> UnSubscribe(UnSubscribeMessage pMessage) => this.Send(pMessage);

        /// <summary>
        /// The task fails with TimeoutException when no reply with the request's TaskID arrives in
        /// time, and with IOException when the connection is or gets closed first.
        /// </summary>
        public Task<IResponseMessage> Send(IRequestMessage pRequest, double pTimeoutInSeconds)
        {
            // Continuations run on the thread pool, so an awaiter does not run inside
            // OnDataReceived on the transport's receive callback.
            var completion = new TaskCompletionSource<IResponseMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            // No reply can come after a disconnect, so the task fails at once instead of waiting
            // out the timeout.
            if (this.disconnected != 0)
            {
                completion.SetException(new System.IO.IOException("Connection " + this.ID + " is closed; " + pRequest + " not sent."));
                return completion.Task;
            }

            // Sending the same request object again while it still waits fails this call without
            // sending; the first call keeps waiting.
            if (!this.pending.TryAdd(pRequest.TaskID, completion))
            {
                completion.SetException(new InvalidOperationException("A request with TaskID " + pRequest.TaskID + " is already waiting for its reply."));
                return completion.Task;
            }

            // With the default 60, the token fires after 60 s. The callback fails the task only if
            // its entry is still in the map.
            var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(pTimeoutInSeconds));
            timeout.Token.Register(() =>
            {
                if (this.pending.TryRemove(pRequest.TaskID, out TaskCompletionSource<IResponseMessage> waiting))
                {
                    waiting.TrySetException(new TimeoutException("No reply to " + pRequest + " within " + pTimeoutInSeconds + " s."));
                }
            });
            // Disposing the source when the task ends in any way stops its timer.
            completion.Task.ContinueWith(t => timeout.Dispose(), TaskScheduler.Default);

            try
            {
                // The entry is registered before the frame goes out, so even an immediate reply
                // finds it.
                this.connection.Send(MessageSerializer.Serialize(pRequest));
            }
            catch (Exception ex)
            {
                // If a reply or a disconnect already removed the entry, that path completed the
                // task and the send exception is dropped.
                if (this.pending.TryRemove(pRequest.TaskID, out _))
                {
                    completion.TrySetException(ex);
                }
            }

            return completion.Task;
        }

        public void Push(IRequestMessage pMessage)
        {
            this.connection.Send(MessageSerializer.Serialize(pMessage));
        }

        public void Reply(IResponseMessage pResponse)
        {
            this.connection.Send(MessageSerializer.Serialize(pResponse));
        }

        public void Close()
        {
            // If the transport also raises disconnected, the second OnDisconnected call returns at
            // once because of the flag.
            this.connection.Close();
            // A transport that closes without raising disconnected still ends the waiting requests.
            this.OnDisconnected(this.connection, "closed by this side");
        }

        private void OnDataReceived(IClientConnection pConnection, byte[] pData)
        {
            object message;
            try
            {
                // A frame that is not an envelope, or whose type is unknown, throws here and is
                // dropped without ending the connection.
                message = MessageSerializer.Deserialize(pData);
            }
            catch (Exception ex)
            {
                log.Warn(this + ": unreadable frame dropped", ex);
                this.Error?.Invoke(this, ex);
                return;
            }

            switch (message)
            {
                case IResponseMessage response:
                    if (this.pending.TryRemove(response.TaskID, out TaskCompletionSource<IResponseMessage> waiting))
                    {
                        // A reply that wins the race against the timeout removes the entry, so the
                        // timeout callback finds nothing to fail.
                        waiting.TrySetResult(response);
                    }
                    else
                    {
                        log.Warn(this + ": reply " + response + " matches no waiting request (late or unknown)");
                        this.Error?.Invoke(this, new InvalidOperationException("Reply " + response + " matches no waiting request."));
                    }
                    break;
                case IRequestMessage request:
                    this.MessageReceived?.Invoke(this, request);
                    break;
                // On the server side this is where the client's SendClientInfo frame sets
                // ClientInfo, since SyncServer builds each client with null.
                case ClientInfo info:
                    this.ClientInfo = info;
                    break;
            }
        }

        private void OnDisconnected(IClientConnection pConnection, string pReason)
        {
            // Only the first caller passes, so pending requests are failed and Disconnected is
            // raised once.
            if (Interlocked.Exchange(ref this.disconnected, 1) != 0)
            {
                return;
            }

            // A ConcurrentDictionary allows removing entries while its keys are enumerated.
            foreach (Guid id in this.pending.Keys)
            {
                if (this.pending.TryRemove(id, out TaskCompletionSource<IResponseMessage> waiting))
                {
                    waiting.TrySetException(new System.IO.IOException("Connection " + this.ID + " closed before the reply came: " + pReason));
                }
            }

            this.Disconnected?.Invoke(this);
        }

        public void Dispose()
        {
            // Close below still calls OnDisconnected directly, so waiting requests fail and
            // Disconnected is raised even after these handlers are removed.
            this.connection.dataReceived -= this.OnDataReceived;
            this.connection.disconnected -= this.OnDisconnected;
            this.Close();
        }

        public override string ToString()
        {
            // For example "SyncClient <ID>" alone, until ClientInfo is set.
            return "SyncClient " + this.ID + (this.ClientInfo != null ? " (" + this.ClientInfo + ")" : "");
        }
    }
}
