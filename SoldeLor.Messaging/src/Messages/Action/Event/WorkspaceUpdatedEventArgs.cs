/*
 * Wraps an Events.Event.WorkspaceUpdated message in a standard EventArgs so an event handler can
 * read it through the Message property, which only the constructor sets.
 */
using System;
using SoldeLor.Messaging.Messages.Events.Event;

namespace SoldeLor.Messaging.Messages.Action.Event
{
    public class WorkspaceUpdatedEventArgs : EventArgs
    {
        public SoldeLor.Messaging.Messages.Events.Event.WorkspaceUpdated Message { get; private set; }

        public WorkspaceUpdatedEventArgs(WorkspaceUpdated msg)
        {
            this.Message = msg;
        }
    }
}
