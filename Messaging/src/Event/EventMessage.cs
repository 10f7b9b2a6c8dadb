using Messaging.Request;

namespace Messaging.Event
{
    /// <summary>
    /// Something the server tells subscribed clients; no reply is expected. Forwarded marks an
    /// event one server passed on from another.
    /// </summary>
    public abstract class EventMessage : RequestMessage
    {
        public bool Forwarded { get; set; }

        protected EventMessage(bool pForwarded)
        {
            Forwarded = pForwarded;
        }
    }
}
