using System;
using System.Collections.Generic;
using SoldeLor.Cancellation;
using SoldeLor.DB;
using SoldeLor.Events;

namespace SoldeLor.Event
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// Turns changes of a replica into stored events and keeps them up to date.
    /// </summary>
    public interface IReplicaChanges : ICancellable, IDisposable
    {
        /// <summary>
        /// Whether created and deleted events are announced through ReplicaChanges.EventChanged.
        /// </summary>
        bool NotifyEventChanges { get; set; }

        IEnumerable<Event> HandleEvents(List<INodeEvent> nodeEvents);
        List<Event> SaveEvents(List<Event> events);
        void UpdateEvents(List<Event> events);
        List<Event> CreateEvents(List<Event> events, bool pUpdateIfExists);
        List<Event> DeleteEventsRecursive(string relativePath);
        bool DeleteEvent(string pRelativePath);
        bool DeleteEventIfExistsWithType(string relativePath, EventType eventType);
        List<Event> DeleteEventsBySyncType(SyncPathType syncPathType);
        List<Event> DeleteEventsRecursiveBySyncType(string relativePath, SyncPathType syncPathType);
        List<Event> DeleteEventsWithRecursiveMode(RecursiveMode recursiveMode);
    }
}
