using System;
using System.Collections.Generic;

namespace SoldeLor.Event
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// Events of a workspace that were created, changed or deleted.
    /// </summary>
    public class EventsChangedEventArgs : EventArgs
    {
        public string WorkspaceName { get; private set; }
        public List<Event> Events { get; private set; }

        public EventsChangedEventArgs(string workspaceName, List<Event> events)
        {
            WorkspaceName = workspaceName;
            Events = events;
        }
    }

    /// <summary>
    /// Tells listeners (status displays) about event changes in any workspace.
    /// </summary>
    public class EventChangedNotifier
    {
        public event EventHandler<EventsChangedEventArgs> EventsUpdated;
        public event EventHandler<EventsChangedEventArgs> EventsDeleted;

        public void InvokeEventsUpdated(string workspaceName, List<Event> events)
        {
            EventsUpdated?.Invoke(this, new EventsChangedEventArgs(workspaceName, events));
        }

        public void InvokeEventsDeleted(string workspaceName, List<Event> events)
        {
            EventsDeleted?.Invoke(this, new EventsChangedEventArgs(workspaceName, events));
        }
    }
}
