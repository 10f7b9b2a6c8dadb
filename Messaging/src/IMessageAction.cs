using System;
using Messaging.Client;
using Messaging.Request;
using Messaging.Response;

namespace Messaging
{
    /// <summary>
    /// Handles one kind of message the other side sends. The reply, if not null, goes back to the
    /// sender.
    /// </summary>
    public interface IMessageAction
    {
        Type MessageType { get; }

        IResponseMessage Execute(ISyncClient pClient, IRequestMessage pMessage);
    }

    /// <summary>
    /// Base of an action for messages of type T.
    /// </summary>
    public abstract class MessageAction<T> : IMessageAction where T : IRequestMessage
    {
        public Type MessageType => typeof(T);

        public IResponseMessage Execute(ISyncClient pClient, IRequestMessage pMessage) => this.Execute(pClient, (T)pMessage);

        protected abstract IResponseMessage Execute(ISyncClient pClient, T pMessage);
    }
}
