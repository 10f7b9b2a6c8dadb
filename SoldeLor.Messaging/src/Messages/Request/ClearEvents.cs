/*
 * A request to clear events for a task; of these request types it is the only one that overrides
 * Name.
 */
using Messaging.Enum;
using Messaging.Request;
using System;

namespace SoldeLor.Messaging.Messages.Request
{
    public class ClearEvents : RequestMessage
    {
        public ClearEvents(Guid pTaskID)
        {
            TaskID = pTaskID;
        }

        public override MessageName Name => MessageName.ClearEvents;
    }
}
