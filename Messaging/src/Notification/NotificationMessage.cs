using Messaging.Request;

namespace Messaging.Notification
{
    /// <summary>
    /// A one-way notice from the other side; no reply is expected.
    /// </summary>
    public abstract class NotificationMessage : RequestMessage
    {
    }
}
