using System;
using System.Threading.Tasks;
using Messaging.Request;
using Messaging.Response;
using Messaging.Subscribe;
using Messaging.UnSubscribe;

namespace Messaging.Client
{
    public delegate void MessageReceivedHandler(ISyncClient pClient, IRequestMessage pMessage);

    public delegate void SyncClientDisconnectedHandler(ISyncClient pClient);

    /// <summary>
    /// A message connection to the other side. Requests sent with Send or Subscribe complete when
    /// the reply with the same TaskID arrives, or fail when the timeout passes or the connection
    /// drops. Requests the other side sends arrive through MessageReceived and are answered with
    /// Reply.
    /// </summary>
    public interface ISyncClient
    {
        Guid ID { get; }

        /// <summary>
        /// This side's info on a client; on the server side, the info the client sent.
        /// </summary>
        ClientInfo ClientInfo { get; }

        bool IsConnected { get; }

        /// <summary>
        /// Seconds a request waits for its reply.
        /// </summary>
        double TimeoutInSeconds { get; set; }

        event MessageReceivedHandler MessageReceived;

        event SyncClientDisconnectedHandler Disconnected;

        Task<IResponseMessage> Send(IRequestMessage pRequest);

        Task<IResponseMessage> Send(IRequestMessage pRequest, double pTimeoutInSeconds);

        Task<T> Send<T>(IRequestMessage pRequest) where T : class, IResponseMessage;

        Task<IResponseMessage> Subscribe(SubscribeMessage pMessage);

        Task<IResponseMessage> UnSubscribe(UnSubscribeMessage pMessage);

        /// <summary>
        /// Sends a message that expects no reply: an event, a notification.
        /// </summary>
        void Push(IRequestMessage pMessage);

        /// <summary>
        /// Answers a request the other side sent.
        /// </summary>
        void Reply(IResponseMessage pResponse);

        void Close();
    }
}
