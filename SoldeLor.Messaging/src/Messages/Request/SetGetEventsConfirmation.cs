/*
 * Request whose only data is the task ID that its constructor sets.
 */
using Messaging.Request;
using System;

namespace SoldeLor.Messaging.Messages.Request
{
    public class SetGetEventsConfirmation : RequestMessage
    {
        public SetGetEventsConfirmation(Guid pTaskID)
        {
            TaskID = pTaskID;
        }
    }
}
