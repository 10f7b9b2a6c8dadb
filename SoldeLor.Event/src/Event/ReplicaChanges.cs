using System;
using System.Collections.Generic;
using System.Linq;
using SoldeLor.Cancellation;
using SoldeLor.DB;
using SoldeLor.Events;

namespace SoldeLor.Event
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// Base of the change pipelines of a replica: merges incoming events with the events already
    /// stored for their paths, writes the result to the replica's event store and announces it.
    /// A cancelled pipeline stops at its next check with OperationCanceledException.
    /// </summary>
    public abstract class ReplicaChanges : Cancellable, IReplicaChanges
    {
        /// <summary>
        /// Announces created, changed and deleted events of every workspace.
        /// </summary>
        public static EventChangedNotifier EventChanged { get; set; } = new EventChangedNotifier();

        protected readonly IReplicaEvents replicaEvents;
        protected bool creatingEvents;
        protected bool disposed;

        public bool NotifyEventChanges { get; set; } = true;

        protected ReplicaChanges(IReplicaEvents replicaEvents)
        {
            this.replicaEvents = replicaEvents;
        }

        public abstract IEnumerable<Event> HandleEvents(List<INodeEvent> nodeEvents);
        public abstract List<Event> SaveEvents(List<Event> events);
        public abstract void UpdateEvents(List<Event> events);
        public abstract List<Event> CreateEvents(List<Event> events, bool pUpdateIfExists);
        public abstract List<Event> DeleteEventsRecursive(string relativePath);
        public abstract bool DeleteEvent(string pRelativePath);
        public abstract bool DeleteEventIfExistsWithType(string relativePath, EventType eventType);
        protected abstract void InvokeEventChanges(List<Event> changes);
        protected abstract void InvokeEventDeletes(List<Event> pDeletes);

        public virtual List<Event> DeleteEventsBySyncType(SyncPathType syncPathType)
        {
            List<Event> deleted = replicaEvents.Delete(syncPathType);
            InvokeEventDeletes(deleted);
            return deleted;
        }

        public virtual List<Event> DeleteEventsRecursiveBySyncType(string relativePath, SyncPathType syncPathType)
        {
            List<Event> deleted = replicaEvents.DeleteRecursive(relativePath, syncPathType);
            InvokeEventDeletes(deleted);
            return deleted;
        }

        public virtual List<Event> DeleteEventsWithRecursiveMode(RecursiveMode recursiveMode)
        {
            List<Event> deleted = replicaEvents.Delete(recursiveMode);
            InvokeEventDeletes(deleted);
            return deleted;
        }

        /// <summary>
        /// Throws OperationCanceledException once a cancellation was requested; the caller keeps
        /// the events it was saving.
        /// </summary>
        protected void ThrowWhenCancelled(List<Event> pendingEvents)
        {
            if (Status != CancellationState.NotInitiated)
            {
                throw new OperationCanceledException($"Cancelled while saving {pendingEvents?.Count ?? 0} events");
            }
        }

        /// <summary>
        /// Merges a batch with the stored events of its paths and writes it to the event store:
        /// stored events that a change replaces or cancels are removed, events of unchanged type
        /// are updated, and the rest is added. Returns the updated and added events.
        /// </summary>
        protected virtual IEnumerable<Event> CreateEventsBundled(List<Event> pEvents)
        {
            Dictionary<string, EventSyncTypeLink> eventsSyncTypeList = new Dictionary<string, EventSyncTypeLink>();
            Dictionary<string, Event> renameEvents = new Dictionary<string, Event>();
            Dictionary<string, Event> addEvents = new Dictionary<string, Event>();
            Dictionary<string, Event> removeEvents = new Dictionary<string, Event>();
            Dictionary<string, Event> filteredRenameEvents = new Dictionary<string, Event>();

            foreach (string path in pEvents.Select(e => e.Path).Distinct())
            {
                foreach (Event stored in replicaEvents.GetAllByPath(path))
                {
                    if (!eventsSyncTypeList.ContainsKey(stored.Path))
                    {
                        eventsSyncTypeList.Add(stored.Path, new EventSyncTypeLink(stored.GetSyncType(), stored));
                    }
                    else
                    {
                        eventsSyncTypeList[stored.Path].Add(stored.GetSyncType(), stored);
                    }
                }
            }

            Dictionary<string, Event> updateEvents = AddEventToCorrectLists(pEvents, ref eventsSyncTypeList, ref renameEvents,
                ref addEvents, ref removeEvents, ref filteredRenameEvents);

            ThrowWhenCancelled(pEvents);

            List<Event> removed = removeEvents.Values.ToList();
            List<Event> updated = updateEvents.Values.ToList();
            List<Event> added = addEvents.Values.ToList();

            replicaEvents.RemoveRange(removed);
            replicaEvents.UpdateRange(updated);
            replicaEvents.AddRange(added);

            List<Event> changed = updated.Concat(added).ToList();
            if (removed.Count > 0)
            {
                InvokeEventDeletes(removed);
            }
            if (changed.Count > 0)
            {
                InvokeEventChanges(changed);
            }
            return changed;
        }

        /// <summary>
        /// Sorts incoming events against the stored ones (eventsSyncTypeList, by path and sync
        /// type), in order, so later events of a batch see the earlier ones:
        /// - no stored event: the event is to be added (nonFilteredOutsideRenameEvents);
        /// - a stored New followed by Deleted cancel out: the stored event is to be removed
        ///   (nonFilteredOutsideReverseEvents) and nothing is added;
        /// - a stored New stays New when changed again; a stored Deleted followed by New becomes
        ///   DataUpdated;
        /// - when the merged type equals the stored type the event takes the stored ID and is to
        ///   be updated (the returned dictionary); otherwise the stored event is to be removed
        ///   and the merged one added.
        /// Renamed and Moved events are also listed in nonFilteredRenameEvents. Keys are path and
        /// sync type.
        /// </summary>
        protected Dictionary<string, Event> AddEventToCorrectLists(List<Event> pEvents,
            ref Dictionary<string, EventSyncTypeLink> eventsSyncTypeList,
            ref Dictionary<string, Event> nonFilteredRenameEvents,
            ref Dictionary<string, Event> nonFilteredOutsideRenameEvents,
            ref Dictionary<string, Event> nonFilteredOutsideReverseEvents,
            ref Dictionary<string, Event> filteredRenameEvents)
        {
            Dictionary<string, Event> remainingEvents = new Dictionary<string, Event>();

            foreach (Event incoming in pEvents)
            {
                SyncPathType syncType = incoming.GetSyncType();
                string key = $"{incoming.Path}|{syncType}";
                EventType incomingType = incoming.GetEventType();

                if (incomingType == EventType.Renamed || incomingType == EventType.Moved)
                {
                    nonFilteredRenameEvents[key] = incoming;
                }

                Event stored = null;
                eventsSyncTypeList.TryGetValue(incoming.Path, out EventSyncTypeLink link);
                link?.TryGet(syncType, out stored);

                if (stored == null)
                {
                    nonFilteredOutsideRenameEvents[key] = incoming;
                    Link(eventsSyncTypeList, incoming);
                    continue;
                }

                // The stored event is either in the database (it has no entry in the add list)
                // or was added earlier in this batch.
                bool storedIsPending = nonFilteredOutsideRenameEvents.ContainsKey(key) || remainingEvents.ContainsKey(key);
                EventType storedType = stored.GetEventType();

                if (storedType == EventType.New && incomingType == EventType.Deleted)
                {
                    RemoveStored(key, stored, storedIsPending, remainingEvents, nonFilteredOutsideRenameEvents, nonFilteredOutsideReverseEvents);
                    link.Remove(syncType);
                    continue;
                }

                EventType mergedType = incomingType;
                if (storedType == EventType.New && incomingType != EventType.Deleted)
                {
                    mergedType = EventType.New;
                }
                else if (storedType == EventType.Deleted && incomingType == EventType.New)
                {
                    mergedType = EventType.DataUpdated;
                }
                incoming.SetEventType(mergedType);

                if (mergedType == storedType)
                {
                    incoming.ID = stored.ID;
                    if (nonFilteredOutsideRenameEvents.ContainsKey(key))
                    {
                        nonFilteredOutsideRenameEvents[key] = incoming;
                    }
                    else
                    {
                        remainingEvents[key] = incoming;
                    }
                }
                else
                {
                    RemoveStored(key, stored, storedIsPending, remainingEvents, nonFilteredOutsideRenameEvents, nonFilteredOutsideReverseEvents);
                    incoming.ID = null;
                    nonFilteredOutsideRenameEvents[key] = incoming;
                }
                Link(eventsSyncTypeList, incoming);
            }

            return remainingEvents;
        }

        private static void RemoveStored(string key, Event stored, bool storedIsPending, Dictionary<string, Event> updates,
            Dictionary<string, Event> adds, Dictionary<string, Event> removes)
        {
            if (adds.Remove(key))
            {
                // Added earlier in this batch: nothing is in the store yet, unless that add
                // itself replaced a stored row, which stays in the remove list.
                return;
            }
            updates.Remove(key);
            if (!storedIsPending || stored.ID != null)
            {
                removes[key] = stored;
            }
        }

        private static void Link(Dictionary<string, EventSyncTypeLink> eventsSyncTypeList, Event evnt)
        {
            if (eventsSyncTypeList.TryGetValue(evnt.Path, out EventSyncTypeLink link))
            {
                link.Add(evnt.GetSyncType(), evnt);
            }
            else
            {
                eventsSyncTypeList.Add(evnt.Path, new EventSyncTypeLink(evnt.GetSyncType(), evnt));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed) return;
            disposed = true;
            base.Dispose(disposing);
        }
    }
}
