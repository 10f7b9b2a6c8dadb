using System;
using Messaging.Enum;

namespace Messaging.Request
{
    /// <summary>
    /// A message that one side sends the other: a request awaiting a reply with the same TaskID,
    /// or an event, subscription or notification.
    /// </summary>
    public interface IRequestMessage
    {
        Guid TaskID { get; set; }

        MessageName Name { get; }
    }
}
