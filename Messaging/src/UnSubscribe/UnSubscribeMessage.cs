using Messaging.Request;

namespace Messaging.UnSubscribe
{
    /// <summary>
    /// Cancels a subscription; answered with a status.
    /// </summary>
    public abstract class UnSubscribeMessage : RequestMessage
    {
    }
}
