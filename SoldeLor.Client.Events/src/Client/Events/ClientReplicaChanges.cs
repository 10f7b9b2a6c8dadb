/*
 * Turns file-system node events and event descriptions into stored replica events for one
 * workspace. Anything the path filter rejects goes to an ignored-events store, and a save batch
 * that throws goes to an unhandled-events store. Save and update batches first pull back earlier
 * unhandled events and register themselves in a pending map. They then filter and write in chunks
 * of 10000. Created and deleted events are broadcast through the shared
 * ReplicaChanges.EventChanged notifier, tagged with the workspace name. Cancellation waits until
 * no batch is pending, and other methods move events between the active and ignored stores by path
 * key or regex.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using IO;
using IO.Path;
using Logging;
using SoldeLor.Cancellation;
using SoldeLor.Client.DB;
using SoldeLor.Client.Event;
using SoldeLor.ClientEvent;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using SoldeLor.Event;
using SoldeLor.Events;
using SoldeLor.Utilities;

namespace SoldeLor.Client.Events
{
    using Event = SoldeLor.DB.Models.Event;

    public class ClientReplicaChanges : ReplicaChanges, IClientReplicaChanges
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(ClientReplicaChanges));
        private readonly Client.Filter.IPathFilter pathFilter;
        private readonly IIgnoredEvents ignoredEvents;
        private readonly IUnhandledEvents unhandledEvents;

        private readonly string WorkspaceName;

        private readonly IClientReplicaEvents clientReplicaEvents;
        /// <summary>
        /// The factory is created per instance rather than injected, and it is used only by
        /// HandleEvents and the CreateEvent overload taking an IReplicaEvent.
        /// </summary>
        private readonly IClientEventFactory clientEventFactory = new ClientEventFactory();

        private readonly object syncRoot = new object();
        /// <summary>
        /// Each SaveEvents or UpdateEvents call adds its batch here under a fresh Guid and removes
        /// it in a finally block. DoCancel polls until this map is empty, so it tracks how many
        /// batches are in flight.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, List<Event>> pendingSavesAndUpdates = new ConcurrentDictionary<Guid, List<Event>>();


        public ClientReplicaChanges(IClientReplicaEvents clientReplicaEvents, Client.Filter.IPathFilter pathFilter, IIgnoredEvents ignoredEvents,
            IUnhandledEvents unhandledEvents, string WorkspaceName) : base(clientReplicaEvents)
        {
            this.ignoredEvents = ignoredEvents;
            this.WorkspaceName = WorkspaceName;
            this.clientReplicaEvents = clientReplicaEvents;
            this.unhandledEvents = unhandledEvents;
            this.pathFilter = pathFilter;
        }

        /// <summary>
        /// Creates new Events based on native FileSystem events and updates index
        /// </summary>
        /// <param name="nodeEvents">Notified FileSystem events</param>
        public override IEnumerable<Event> HandleEvents(List<INodeEvent> nodeEvents)
        {
            // This base-class flag stays raised while node events are converted and saved, and it
            // is lowered only after every chunk has gone through SaveEvents.
            creatingEvents = true;

            List<Event> finalList = new List<Event>();

            if (nodeEvents.Count > 0)
            {
                // Node events marked SkipEventCreation are dropped from the caller's list itself.
                // The count check only skips the call on an empty list.
                nodeEvents.RemoveAll(ne => ne.SkipEventCreation);
            }

            // Batches are cut into chunks of at most 10000. For example, 25000 node events give
            // chunks of 10000, 10000 and 5000, and each chunk is passed to SaveEvents separately.
            List<List<INodeEvent>> chunkedList = nodeEvents.ChunkList(10000);

            foreach (List<INodeEvent> chunk in chunkedList)
            {
                List<Event> events = new List<Event>();

                foreach (INodeEvent nodeEvent in chunk)
                {
                    // This is a direct cast, so an INodeEvent that is not a NodeEvent throws
                    // InvalidCastException and aborts the whole call.
                    NodeEvent ne = (NodeEvent)nodeEvent;

                    IClientEventInfo info = clientEventFactory.Create(ne.Node.Path, ne.EventType, ne.Node.Type);
                    // Events built from local file-system changes start unsynced, flow from the
                    // client, have normal priority, and take the node event's path sync type.
                    info.SyncStatus = SyncStatus.None;
                    info.SyncDirection = SyncDirection.FromClient;
                    info.SyncType = ne.SyncPathType;
                    info.HighPriority = false;
                    events.Add(new Event(info));
                }

                // Only the first SaveEvents call normally finds stored unhandled events, because
                // that call clears them; later chunks append only ones that arrived in between.
                finalList.AddRange(SaveEvents(events));
            }

            creatingEvents = false;

            return finalList;
        }

        /// <summary>
        /// Creates new Events based on native FileSystem events and updates index
        /// </summary>
        /// <param name="events">Notified FileSystem events</param>
        public override List<Event> SaveEvents(List<Event> events)
        {
            // The key is unique per call, so concurrent saves and updates never overwrite each
            // other's pending entry.
            Guid guid = Guid.NewGuid();

            List<Event> createdEvents = new List<Event>();

            try
            {
                try
                {
                    // Events that failed in an earlier batch are retried by appending them to this
                    // batch, which mutates the caller's list. Clearing runs only after the append
                    // succeeds. If reading them throws, the error is logged, nothing is cleared,
                    // and the batch proceeds without them.
                    IEnumerable<Event> unhandledEventsList = unhandledEvents.GetAll().Select(e => e.ToEvent());

                    events.AddRange(unhandledEventsList);

                    unhandledEvents.ClearAllUnhandledEvents();
                }
                catch (Exception ex)
                {
                    log?.Error("Failed to get all unhandled events before saving", ex);
                }

                // This stores the list reference as it is before filtering; reassigning the local
                // variable below does not change the stored entry.
                pendingSavesAndUpdates.TryAdd(guid, events);

                // Filter returns the events that pass and puts the rejected ones into removed,
                // which are later merged into the ignored store rather than dropped.
                events = pathFilter.Filter(events, out List<Event> removed);

                if (events.Count > 0)
                {
                    // Aggregate throws on an empty sequence, so the count guard is required and
                    // not just an optimisation.
                    log?.Debug("[EVENT HELPER][FILE_SYSTEM_CHANGES][NOT IN ARCHIVE] " + events.Select(e => e.ToString()).Aggregate((a, b) => a + System.Environment.NewLine + b));
                }

                List<List<Event>> chunkedList = events.ChunkList(10000);

                foreach (List<Event> chunk in chunkedList)
                {
                    // Only events reported back by the bundled creation are returned to the
                    // caller; ignored events are never part of the result.
                    createdEvents.AddRange(CreateEventsBundled(chunk));
                }

                List<List<Event>> chunkedIgnoredList = removed.ChunkList(10000);

                foreach (List<Event> chunk in chunkedIgnoredList)
                {
                    CreateIgnoredEventsBundled(chunk);
                }

                return createdEvents;
            }
            catch (Exception)
            {
                // Any exception is swallowed and the batch goes to the unhandled store so the next
                // save or update retries it. Before filtering, this is the full list; after
                // filtering, it is only the kept events. Whatever was created so far is still
                // returned.
                unhandledEvents.Create(events);
            }
            finally
            {
                // Removal happens in finally so a failed batch never leaves DoCancel waiting
                // forever.
                pendingSavesAndUpdates.TryRemove(guid, out _);
            }

            return createdEvents;
        }

        public override List<Event> CreateEvents(List<Event> events, bool pUpdateIfExists)
        {
            // Rejected events are stored as ignored. The kept ones are rebuilt as fresh infos that
            // copy parent, path key, revert flag and sync direction and type, with status and
            // priority reset.
            List<Event> remainingEvents = pathFilter.Filter(events, out List<Event> removedEvents);

            if (removedEvents.Count > 0)
            {
                ignoredEvents.Create(removedEvents);
            }

            if (remainingEvents.Count == 0)
            {
                // An empty list, never null, is returned when everything was filtered out.
                return new List<Event>();
            }

            List<IEventInfo> infos = remainingEvents.Select(e =>
            {
                IClientEventInfo info = new ClientEventInfo(e.Path, e.GetEventType(), e.GetNodeType());

                info.Parent = e.Parent;
                info.PathKey = e.PathKey;
                info.Revert = e.IsRevertEvent;

                info.HighPriority = false;
                info.SyncStatus = SyncStatus.None;
                info.SyncDirection = e.GetSyncDirection();
                info.SyncType = e.GetSyncType();

                return (IEventInfo)info;

            }).ToList();

            // The update-if-exists flag is passed to the store unchanged. Subscribers are notified
            // only when the store reports at least one change.
            List<Event> changes = clientReplicaEvents.Create(infos, pUpdateIfExists);

            if (changes.Count > 0)
            {
                InvokeEventChanges(changes);
            }

            return changes;
        }

        /// <summary>
        /// Filter returns true for an excluded path. Such a path is recorded as an ignored event
        /// built from the info. Otherwise the event is stored under the replica path's relative
        /// form, and null is returned both when ignored and when the store yields null.
        /// </summary>
        public Event CreateEvent(IReplicaEvent replicaEvent, EventType eventType, NodeType nodeType)
        {
            IClientEventInfo info = clientEventFactory.Create(replicaEvent.Path, eventType, nodeType);
            info.SyncStatus = SyncStatus.None;
            info.SyncDirection = SyncDirection.FromClient;
            info.SyncType = replicaEvent.SyncPathType;
            info.HighPriority = false;

            if (!pathFilter.Filter(info.Path))
            {
                Event change = replicaEvents.Create(replicaEvent.Path.Relative, info);

                if (change != null)
                {
                    InvokeEventChanges(new List<Event>() { change });
                }

                return change;
            }
            else
            {
                ignoredEvents.Create(new Event(info));
                return null;
            }
        }

        /// <summary>
        /// This works like the replica-event overload, but the caller supplies the info, and the
        /// given path is used for both filtering and storage.
        /// </summary>
        public Event CreateEvent(string path, IClientEventInfo info)
        {
            if (!pathFilter.Filter(path))
            {
                Event change = replicaEvents.Create(path, info);

                if (change != null)
                {
                    InvokeEventChanges(new List<Event>() { change });
                }

                return change;
            }
            else
            {
                ignoredEvents.Create(new Event(info));
                return null;
            }
        }

        /// <summary>
        /// The IPath overload forwards pUpdateIfExists, defaulting to true, and follows the same
        /// ignore-or-store-and-notify rule as the other single-event overloads.
        /// </summary>
        public Event CreateEvent(IPath pPath, IClientEventInfo pClientEventInfo, bool pUpdateIfExists = true)
        {
            if (!pathFilter.Filter(pPath))
            {
                Event change = replicaEvents.Create(pPath, pClientEventInfo, pUpdateIfExists);

                if (change != null)
                {
                    InvokeEventChanges(new List<Event>() { change });
                }

                return change;
            }
            else
            {
                ignoredEvents.Create(new Event(pClientEventInfo));
                return null;
            }
        }

        public List<Event> CreateEvents(List<string> paths, IClientEventInfo info, bool pUpdateIfExists = true)
        {
            // Each removed path is paired with the shared info when recorded as ignored. A null
            // info skips ignored recording but is still passed on for the kept paths.
            List<string> remainingpaths = pathFilter.Filter(paths, out List<string> removedPaths);

            if (removedPaths.Count > 0 && info != null)
            {
                ignoredEvents.Create(removedPaths, info);
            }

            if (remainingpaths.Count == 0)
            {
                return new List<Event>();
            }

            List<Event> changes = replicaEvents.Create(remainingpaths, info, pUpdateIfExists);

            if (changes.Count > 0)
            {
                InvokeEventChanges(changes);
            }

            return changes;
        }

        public List<Event> CreateEvents(List<IClientEventInfo> infoList, bool pUpdateIfExists)
        {
            // Matching is by path string, so every info sharing a removed path goes to the ignored
            // store. The caller's infoList is pruned in place, which is why later steps use
            // infoList directly. Both Contains checks scan lists, so cost grows with input size
            // times removed or kept count.
            List<string> remainingpaths = pathFilter.Filter(infoList.Select(e => e.Path).ToList(), out List<string> removedPaths);
            List<IClientEventInfo> removedEvents = infoList.Where(e => removedPaths.Contains(e.Path)).ToList();
            infoList.RemoveAll(e => !remainingpaths.Contains(e.Path));

            if (removedPaths.Count > 0)
            {
                ignoredEvents.Create(removedEvents);
            }

            if (infoList.Count == 0)
            {
                return new List<Event>();
            }

            List<Event> changes = clientReplicaEvents.Create(infoList, pUpdateIfExists);

            if (changes.Count > 0)
            {
                InvokeEventChanges(changes);
            }

            return changes;
        }

        public List<Event> AddEvents(IEnumerable<KeyValuePair<string, IClientEventInfo>> eventDescriptions, Dictionary<string, Event> excludeEvents)
        {
            // ToDictionary throws ArgumentException if two descriptions share a key, before any
            // filtering or storing happens.
            Dictionary<string, IClientEventInfo> convertedDictionary = eventDescriptions.ToDictionary(k => k.Key, v => v.Value);

            // Only the entries that pass the filter are created; the removed ones become ignored
            // events.
            eventDescriptions = pathFilter.Filter(convertedDictionary, out Dictionary<string, IClientEventInfo> removedevents);

            if (removedevents.Count > 0)
            {
                ignoredEvents.Create(removedevents);
            }

            // excludeEvents is handed to the store unchanged, and only the filtered descriptions
            // are created.
            List<Event> changes = clientReplicaEvents.Create(eventDescriptions, excludeEvents);

            if (changes.Count > 0)
            {
                InvokeEventChanges(changes);
            }

            return changes;
        }

        public override void UpdateEvents(List<Event> events)
        {
            // This mirrors SaveEvents: it retries unhandled events, registers as pending, filters,
            // and writes in 10000-event chunks. However, it discards the created events and
            // returns nothing.
            Guid guid = Guid.NewGuid();

            try
            {

                try
                {
                    IEnumerable<Event> unhandledEventsList = unhandledEvents.GetAll().Select(e => e.ToEvent());

                    events.AddRange(unhandledEventsList);

                    unhandledEvents.ClearAllUnhandledEvents();
                }
                catch (Exception ex)
                {
                    log?.Error("Failed to get all unhandled events before saving", ex);
                }

                pendingSavesAndUpdates.TryAdd(guid, events);

                events = pathFilter.Filter(events, out List<Event> removedEvents);

                if (events.Count > 0)
                {
                    log?.Debug("[EVENT HELPER][FILE_SYSTEM_CHANGES][NOT IN ARCHIVE] " + events.Select(e => e.ToString()).Aggregate((a, b) => a + System.Environment.NewLine + b));
                }

                List<List<Event>> chunkedList = events.ChunkList(10000);

                foreach (List<Event> chunk in chunkedList)
                {
                    // The result of the bundled creation is not kept, unlike in SaveEvents.
                    CreateEventsBundled(chunk);
                }

                List<List<Event>> chunkedIgnoredList = removedEvents.ChunkList(10000);

                foreach (List<Event> chunk in chunkedIgnoredList)
                {
                    CreateIgnoredEventsBundled(chunk);
                }
            }
            catch (Exception)
            {
                // On failure the current list, which is the filtered one if filtering already ran,
                // is stored as unhandled for the next save or update.
                unhandledEvents.Create(events);
                return;
            }
            finally
            {
                pendingSavesAndUpdates.TryRemove(guid, out _);
            }
        }

        /// <summary>
        /// Merges rejected events into the ignored store. It first loads existing ignored entries
        /// sharing the batch's path keys and groups them per path in an EventSyncTypeLink. It then
        /// lets AddEventToCorrectLists sort the batch. Remaining events are updated,
        /// outside-reverse events are removed, and outside-rename events are added, in that order.
        /// </summary>
        private void CreateIgnoredEventsBundled(List<Event> pEvents)
        {
            Dictionary<string, EventSyncTypeLink> eventsSyncTypeList = new Dictionary<string, EventSyncTypeLink>();
            Dictionary<string, Event> nonFilteredRenameEvents = new Dictionary<string, Event>();
            Dictionary<string, Event> nonFilteredOutsideRenameEvents = new Dictionary<string, Event>();
            Dictionary<string, Event> nonFilteredOutsideReverseEvents = new Dictionary<string, Event>();
            Dictionary<string, Event> filteredRenameEvents = new Dictionary<string, Event>();

            List<string> pathKeyList = pEvents.Select(e => e.PathKey).ToList();

            foreach (IgnoredEvent e in ignoredEvents.GetFromPathKeys(pathKeyList))
            {
                // Cancellation is checked for each loaded ignored entry. Inside SaveEvents or
                // UpdateEvents, anything this throws is caught there and the batch is stored as
                // unhandled.
                ThrowWhenCancelled(pEvents);

                // The first ignored entry for a path creates its link, and later entries for the
                // same path add their sync type to it. For example, two entries at one path with
                // different sync types end up in a single link.
                if (!eventsSyncTypeList.ContainsKey(e.Path))
                {
                    eventsSyncTypeList.Add(e.Path, new EventSyncTypeLink(e.GetSyncType(), e.ToEvent()));
                }
                else
                {
                    eventsSyncTypeList[e.Path].Add(e.GetSyncType(), e.ToEvent());
                }
            }

            Dictionary<string, Event> remainingEvents = AddEventToCorrectLists(pEvents, ref eventsSyncTypeList, ref nonFilteredRenameEvents,
                ref nonFilteredOutsideRenameEvents, ref nonFilteredOutsideReverseEvents, ref filteredRenameEvents);

            List<Event> createUpdateIgnoredEvents = remainingEvents.Select(e => e.Value).ToList();
            List<Event> deleteIgnoredEvents = nonFilteredOutsideReverseEvents.Select(e => e.Value).ToList();
            List<Event> ignoreEvents = nonFilteredOutsideRenameEvents.Select(e => e.Value).ToList();

            ignoredEvents.UpdateRange(createUpdateIgnoredEvents.Select(e => new IgnoredEvent(e)).ToList());

            ignoredEvents.RemoveRange(deleteIgnoredEvents.Select(e => new IgnoredEvent(e)).ToList());

            ignoredEvents.AddRange(ignoreEvents.Select(e => new IgnoredEvent(e)).ToList());
        }

        public override List<Event> DeleteEventsRecursive(string relativePath)
        {
            // A null or empty path wipes both the active and ignored stores before the recursive
            // delete runs with that same path.
            if (string.IsNullOrEmpty(relativePath))
            {
                replicaEvents.Clear();
                ignoredEvents.Clear();
            }

            List<Event> deletedEvents = replicaEvents.DeleteRecursive(relativePath);

            ignoredEvents.DeleteRecursive(relativePath);

            // Only deletions from the active store are broadcast; ignored entries removed here
            // raise no notification.
            InvokeEventDeletes(deletedEvents);

            return deletedEvents;
        }

        public override bool DeleteEvent(string pRelativePath)
        {
            try
            {
                Event @event = replicaEvents.GetByPath(pRelativePath);

                // Ignored entries at the path are deleted whether or not an active event exists.
                // The result is true only when an active event was found and deleted.
                IEnumerable<IgnoredEvent> ignoredEventsAtPath = ignoredEvents.GetByPath(pRelativePath);

                if (ignoredEventsAtPath != null)
                {
                    foreach (IgnoredEvent item in ignoredEventsAtPath)
                    {
                        ignoredEvents.Delete(item);
                    }
                }

                if (@event != null)
                {
                    List<Event> deleted = replicaEvents.Delete(@event);

                    InvokeEventDeletes(deleted);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception is logged at debug level and reported as false, the same result as
                // when no event exists. Ignored entries deleted before the failure stay deleted.
                log?.Debug($"DeleteEvent failed on [{pRelativePath}]");
                return false;
            }

        }

        public override bool DeleteEventIfExistsWithType(string relativePath, EventType eventType)
        {
            try
            {
                Event @event = replicaEvents.GetByPath(relativePath);

                IEnumerable<IgnoredEvent> ignoredEventsAtPath = ignoredEvents.GetByPath(relativePath);

                if (ignoredEventsAtPath != null)
                {
                    foreach (IgnoredEvent item in ignoredEventsAtPath)
                    {
                        // Only ignored entries of the requested type are removed. This happens
                        // even when the active event is missing or has a different type, in which
                        // case false is returned.
                        if (item.GetEventType() == eventType)
                        {
                            ignoredEvents.Delete(item);
                        }
                    }
                }

                if (@event != null && @event.GetEventType() == eventType)
                {
                    List<Event> deleted = replicaEvents.Delete(@event);

                    InvokeEventDeletes(deleted);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                log?.Debug($"Delete event if exists with type failed on {relativePath} with type {eventType}");
                return false;
            }
        }

        protected override void InvokeEventChanges(List<Event> changes)
        {
            if (NotifyEventChanges)
            {
                // EventChanged is reached through the class name, so one notifier serves every
                // instance, and WorkspaceName tells subscribers which workspace changed. Nothing
                // is sent when NotifyEventChanges is off or no notifier is set.
                ReplicaChanges.EventChanged?.InvokeEventsUpdated(WorkspaceName, changes);
            }
        }

        protected override void InvokeEventDeletes(List<Event> pDeletes)
        {
            if (NotifyEventChanges)
            {
                // Deletions use the same shared notifier and NotifyEventChanges gate as changes.
                ReplicaChanges.EventChanged?.InvokeEventsDeleted(WorkspaceName, pDeletes);
            }
        }

        protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
        {
            try
            {
                // This blocks the calling thread, checking every 250 ms until no save or update
                // batch is registered in the pending map.
                while (!pendingSavesAndUpdates.IsEmpty)
                {
                    System.Threading.Tasks.Task.Delay(250).Wait();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Confirmation runs in finally, so the canceller is confirmed even if waiting
                // throws.
                confirmCancel.Confirm();
            }
        }

        /// <summary>
        /// This instance disposes the injected replica, ignored and unhandled stores, so callers
        /// must not use them afterwards. The disposed check makes repeat calls do nothing here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                clientReplicaEvents.Dispose();
                ignoredEvents?.Dispose();
                unhandledEvents?.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// All active events for each path key are gathered, removed from the active store, and
        /// recorded as ignored. No change or delete notification is raised.
        /// </summary>
        public void MoveFromEventsToIgnores(IEnumerable<string> pathKeys)
        {
            List<Event> removedEvents = new List<Event>();

            foreach (string pathKey in pathKeys)
            {
                removedEvents.AddRange(clientReplicaEvents.GetAllByPathKey(pathKey));
            }

            clientReplicaEvents.RemoveRange(removedEvents);
            ignoredEvents.Create(removedEvents);
        }

        public void MoveFromEventsToIgnoresRegex(IEnumerable<string> regexList)
        {
            List<Event> events = clientReplicaEvents.GetAll();
            // A filter with no plain paths and the given regex list is used. The events it
            // rejects, meaning the ones matching the regexes, are the ones moved to the ignored
            // store.
            SoldeLor.Filter.PathFilter regexFilter = new Client.Filter.PathFilter(new List<string>(), regexList.ToList());

            regexFilter.Filter(events, out List<Event> removedEvents);
            clientReplicaEvents.RemoveRange(removedEvents);
            ignoredEvents.Create(removedEvents);
        }

        public void MoveFromIgnoresToEvents(IEnumerable<string> pathKeys)
        {
            List<IgnoredEvent> removedEvents = new List<IgnoredEvent>();

            foreach (string pathKey in pathKeys)
            {
                // Each path key pulls in its ignored entry together with all its children, so
                // moving a folder's key restores everything beneath it.
                removedEvents.AddRange(ignoredEvents.GetEventAndAllChildren(pathKey).ToList());
            }

            // Ignored entries are rebuilt as fresh infos that keep path, parent, path key, revert
            // flag and sync direction and type, with status reset to None and normal priority.
            List<IClientEventInfo> removedEventsAsEvents = removedEvents.Select(e =>
            {
                IClientEventInfo info = new ClientEventInfo(e.Path, e.GetEventType(), e.GetNodeType());

                info.Parent = e.Parent;
                info.PathKey = e.PathKey;
                info.Revert = e.IsRevert();
                info.HighPriority = false;
                info.SyncStatus = SyncStatus.None;
                info.SyncDirection = e.GetSyncDirection();
                info.SyncType = e.GetSyncType();

                return info;
            }).ToList();

            // The ignored entries are removed before the active events are created with
            // update-if-exists enabled, and no notifications are raised.
            ignoredEvents.RemoveRange(removedEvents);
            clientReplicaEvents.Create(removedEventsAsEvents, true);
        }

        public void MoveFromIgnoresToEventsRegex(IEnumerable<string> regexList)
        {
            List<IgnoredEvent> ignores = ignoredEvents.GetAll();
            // This is the regex counterpart of MoveFromIgnoresToEvents. Ignored entries rejected
            // by the regex-only filter are restored, but without their children.
            Client.Filter.PathFilter regexFilter = new Client.Filter.PathFilter(new List<string>(), regexList.ToList());

            regexFilter.Filter(ignores, out List<IgnoredEvent> removedEvents);

            List<IEventInfo> removedEventsAsEvents = removedEvents.Select(e =>
            {
                IClientEventInfo info = new ClientEventInfo(e.Path, e.GetEventType(), e.GetNodeType());

                info.Parent = e.Parent;
                info.PathKey = e.PathKey;
                info.Revert = e.IsRevert();
                info.HighPriority = false;
                info.SyncStatus = SyncStatus.None;
                info.SyncDirection = e.GetSyncDirection();
                info.SyncType = e.GetSyncType();

                return (IEventInfo)info;
            }).ToList();

            // Only the regex-matched entries leave the ignored store, and they are recreated as
            // active events, overwriting existing ones at the same path.
            ignoredEvents.RemoveRange(removedEvents);
            clientReplicaEvents.Create(removedEventsAsEvents, true);
        }
    }
}
