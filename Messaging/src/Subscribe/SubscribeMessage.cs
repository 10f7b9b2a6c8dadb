using Messaging.Request;

namespace Messaging.Subscribe
{
    /// <summary>
    /// Asks the server for the events of one kind; answered with a status.
    /// </summary>
    public abstract class SubscribeMessage : RequestMessage
    {
    }
}
