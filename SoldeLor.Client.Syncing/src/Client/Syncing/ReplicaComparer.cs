/*
 * Compares the local and remote replicas under a path and turns the differences into stored events
 * paired with their compare results. FindNewChanges works on newly gathered events. It first
 * stores the remote events and confirms receipt to the remote replica, then compares them. For
 * paths flagged as recursive it runs a full RecursiveState pass and merges those results in.
 * RecursiveState gathers every node and event under a path and replaces the stored remote events
 * there. It then saves the newly created local and remote events and pairs each compare info with
 * its saved event. Cancellation is checked between steps, through both the base class state and an
 * optional external token.
 */
using AccessControl;
using AccessControl.Path;
using IO.Helpers;
using IO.Path;
using Logging;
using Problems.Sync;
using SoldeLor.Cancellation;
using SoldeLor.Client.Replica;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using SoldeLor.Events;
using SoldeLor.Event;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using SoldeLor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SoldeLor.Client.Syncing
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// Dependencies are internal fields rather than private, so other code in the same assembly can
    /// read or replace them after construction.
    /// </summary>
    public class ReplicaComparer : CancellableByToken, IReplicaComparer
    {
        /// <summary>
        /// Built once in the constructor from the local replica's PathFactory and used only to
        /// narrow the set of recursive paths in HandleRecursiveChanges.
        /// </summary>
        private readonly PathPrioritizer pathPrioritizer;
        /// <summary>
        /// The class-wide log records only unexpected duplicate path keys, while syncLog carries
        /// per-run progress messages.
        /// </summary>
        private static readonly ILog log = LogManager.GetClassLogger(typeof(ReplicaComparer));

        /// <summary>
        /// Used as the caller name in the CancellationInfo that ThrowWhenCancelled raises.
        /// </summary>
        private const string CALLER = "ReplicaComparer";


        /// <summary>
        /// Set only by the second constructor; every use is null-conditional, so when it is null
        /// progress messages are simply skipped.
        /// </summary>
        internal ILog syncLog;
        internal IClientLocalReplica localReplica;
        internal IClientRemoteReplica remoteReplica;
        internal IPathPermissions permissions;
        internal ISyncNodeCache syncNodeCache;
        internal IEventComparer eventComparer;
        internal ISyncEventGatherer syncEventGatherer;

        /// <summary>
        /// CancellationToken.None never signals, so until SetToken is called only the base class
        /// cancellation state can stop work.
        /// </summary>
        private CancellationToken externalCancellationToken = CancellationToken.None;

        /// <summary>
        /// localReplica must be non-null here because PathFactory is read from it at once to build
        /// the prioritizer.
        /// </summary>
        public ReplicaComparer(IClientLocalReplica local, IClientRemoteReplica remote, IPathPermissions permissions, ISyncNodeCache syncNodeCache, IEventComparer eventComparer, ISyncEventGatherer syncEventGatherer)
        {
            localReplica = local;
            remoteReplica = remote;
            this.permissions = permissions;
            this.syncNodeCache = syncNodeCache;
            this.eventComparer = eventComparer;
            this.syncEventGatherer = syncEventGatherer;
            this.pathPrioritizer = new PathPrioritizer(localReplica.PathFactory);
        }
        public ReplicaComparer(IClientLocalReplica local, IClientRemoteReplica remote, IPathPermissions permissions, ISyncNodeCache syncNodeCache, IEventComparer eventComparer, ISyncEventGatherer syncEventGatherer, ILog externalLog) : this(local, remote, permissions, syncNodeCache, eventComparer, syncEventGatherer)
        {
            syncLog = externalLog;
        }

        /// <summary>
        /// The order matters: events are gathered, stored, confirmed to the remote, then compared,
        /// and only then are recursive paths expanded and the recursive-mode events deleted.
        /// </summary>
        public List<ICompareEvent> FindNewChanges(IPath path)
        {
            // A null path means the whole replica, expressed as a rootless path built from the
            // root path with an empty relative part.
            if (path == null)
            {
                path = GlobalPathFactory.GetRootless().CreateFromRelativePath(localReplica.Root.Root.Path, "");
            }

            NewPathEntries newPathEntries = syncEventGatherer.GetNewEventsFromPath(path);
            ThrowWhenCancelled();

            // Remote events are stored locally before the remote side is told they were fetched
            // and before any comparison runs.
            localReplica.ReplicaChanges.SaveEvents(newPathEntries.RemoteEvents);

            remoteReplica.SetGetEventsConfirmation();
            ThrowWhenCancelled();

            List<ICompareEvent> compareEvents = eventComparer.Compare(newPathEntries);
            ThrowWhenCancelled();

            // Runs after the plain comparison because HandleRecursiveChanges drops any recursive
            // result whose PathKey already appears in compareEvents.
            List<ICompareEvent> recursiveCompareEvents = HandleRecursiveChanges(newPathEntries, compareEvents);

            // Events stored with ClientOnly or Both recursive mode are deleted once their paths
            // have been expanded; events with mode None stay.
            localReplica.ReplicaChanges.DeleteEventsWithRecursiveMode(RecursiveMode.ClientOnly);
            localReplica.ReplicaChanges.DeleteEventsWithRecursiveMode(RecursiveMode.Both);
            ThrowWhenCancelled();

            return compareEvents.Concat(recursiveCompareEvents).ToList();
        }

        /// <summary>
        /// Turns the recursive paths found by the gatherer into full RecursiveState results,
        /// excluding paths already covered by the direct changes in newChanges.
        /// </summary>
        private List<ICompareEvent> HandleRecursiveChanges(NewPathEntries resultEntries, List<ICompareEvent> newChanges)
        {
            // Maps RecursiveMode to prioritizer options: None to None, ClientOnly to Folder, Both
            // to RootFolder; any other value throws InvalidCastException and aborts the whole
            // call.
            Dictionary<IPath, PathPrioritizerOptions> recursivePaths = resultEntries.RecursivePaths.ToDictionary(kv => kv.Key, kv =>
            {
                switch (kv.Value.Mode)
                {
                    case RecursiveMode.None:
                        return PathPrioritizerOptions.None;
                    case RecursiveMode.ClientOnly:
                        return PathPrioritizerOptions.Folder;
                    case RecursiveMode.Both:
                        return PathPrioritizerOptions.RootFolder;
                    default:
                        throw new InvalidCastException(@"Could not convert value from ""RecursiveMode"" to ""OptimizeOptions""");
                }
            });

            // Keyed by the string path key for prefix matching in GetEventTypeForPath;
            // ToDictionary throws ArgumentException if two recursive paths share the same key
            // string.
            Dictionary<string, EventType> recursivePathsWithType = resultEntries.RecursivePaths.ToDictionary(kv => kv.Key.Key, kv => kv.Value.EventType);


            List<IPath> correctRecursivePaths = pathPrioritizer.KeepRelevantRecursivePaths(recursivePaths);

            if (correctRecursivePaths.Count != 0)
            {
                syncLog?.Info($"Recursive paths found get all recorsive nodes for {correctRecursivePaths.Count} Path(s)");
            }

            List<ICompareEvent> compareEvents = new List<ICompareEvent>();
            // Each kept path gets a complete recursive comparison with hasRecursiveEvent set,
            // revert marking, and one event type applied to all of its results.
            foreach (var path in correctRecursivePaths)
            {
                ThrowWhenCancelled();

                List<ICompareEvent> recursiveCompares = RecursiveState(path, true);
                SetRevertEventIfNeeded(recursiveCompares);


                EventType eventType = GetEventTypeForPath(path, recursivePathsWithType);

                List<ICompareEvent> recursiveComparesWithUpdatedEventType = UpdateCompareEventsEventType(recursiveCompares, eventType).ToList();

                // For example, if the direct comparison already yielded an event for key "a/b" and
                // the recursive pass yields one too, the recursive one is removed, so each key
                // appears once per path.
                recursiveComparesWithUpdatedEventType.RemoveAll(re => newChanges.Any(nc => nc.Event.PathKey == re.Event.PathKey));

                compareEvents.AddRange(recursiveComparesWithUpdatedEventType);
            }

            return compareEvents;
        }
        /// <summary>
        /// Marks events as revert events when the local user lacks full access to that exact path.
        /// It only ever sets the flag to true and never clears it, and does nothing when no
        /// permissions object was given.
        /// </summary>
        private void SetRevertEventIfNeeded(List<ICompareEvent> events)
        {
            if (permissions == null)
            {
                return;
            }
            foreach (ICompareEvent eventInfo in events)
            {
                if (permissions.HighestAccessType(localReplica.PathFactory.CreateRelativePath(eventInfo.Event.Path), SearchOptions.Self) != AccessType.ReadAndWrite)
                {
                    eventInfo.Event.IsRevertEvent = true;
                }
            }
        }
        /// <summary>
        /// Picks the event type recorded for the most specific recursive path key that starts with
        /// this path's key, as adjusted by EnsurePathEndsWithDirectorySeparatorIfNotEmpty. With no
        /// match it falls back to EventType.Event.
        /// </summary>
        private EventType GetEventTypeForPath(IPath path, Dictionary<string, EventType> pathKeysWithType)
        {
            var pathsInEvent = pathKeysWithType.Select(o => o.Key).ToList();
            var pathKey = path.Key.EnsurePathEndsWithDirectorySeparatorIfNotEmpty();

            // Plain string StartsWith, so matching is by text prefix, not by path segments.
            List<string> eventsForPath = pathsInEvent.Where((k) => k.StartsWith(pathKey)).ToList();

            if (eventsForPath.Count == 0)
            {
                return EventType.Event;
            }
            else if (eventsForPath.Count == 1)
            {
                return pathKeysWithType[eventsForPath[0]];
            }
            else
            {
                // Longest key wins; OrderByDescending is stable, so among equal lengths the first
                // key in dictionary order is chosen. For keys "x/a" and "x/a/b", "x/a/b" is
                // picked.
                var firstForBiggest = eventsForPath.OrderByDescending((k) => k.Length).FirstOrDefault();
                return pathKeysWithType[firstForBiggest];
            }
        }
        /// <summary>
        /// Lazy iterator: SetEventType runs only as the sequence is enumerated, which is why the
        /// caller forces it with ToList before filtering.
        /// </summary>
        private IEnumerable<ICompareEvent> UpdateCompareEventsEventType(IEnumerable<ICompareEvent> events, EventType eventType)
        {
            foreach (var e in events)
            {
                ThrowWhenCancelled();

                e.Event.SetEventType(eventType);
                yield return e;
            }
        }

        /// <summary>
        /// Public entry point for a full recursive comparison without a recursive event behind it.
        /// </summary>
        public List<ICompareEvent> RecursiveState(IPath path)
        {
            return RecursiveState(path, false);
        }

        private List<ICompareEvent> RecursiveState(IPath path, bool hasRecursiveEvent)
        {
            // A null path means the replica root, obtained from an empty relative path.
            if (path == null)
            {
                path = localReplica.GetIPathFromRelativePath("");
            }

            RecursivePathEntries resultEntries = syncEventGatherer.GetRecursiveEventsFromPath(path);
            ThrowWhenCancelled();

            List<ICompareInfo> compareInfos = eventComparer.Compare(resultEntries, hasRecursiveEvent);
            ThrowWhenCancelled();


            // The node cache is optional; when present it receives every local and remote node
            // that was gathered.
            syncNodeCache?.AddLocalRange(resultEntries.LocalNodes);
            syncNodeCache?.AddRemoteRange(resultEntries.RemoteNodes);
            ThrowWhenCancelled();

            syncLog?.Info("Removing old remote events...");
            // Stored remote events under the path are cleared before the freshly compared ones are
            // added, so outdated remote events do not linger.
            RemoveEventsByPathAndSyncType(path, SyncPathType.Remote);
            ThrowWhenCancelled();

            syncLog?.Info("Saving new local and remote events...");

            var (eventsToCreateInDictionaryLocal, eventsToCreateInDictionaryRemote) = GetEventsToCreateList(compareInfos);
            ThrowWhenCancelled();

            // Existing local events are handed to AddEvents so creation can skip them; remote
            // creation below gets an empty dictionary and skips nothing.
            var localEventDictionary = GetEventsToIgnoreInCreation(resultEntries.LocalEvents);
            ThrowWhenCancelled();

            List<Event> events = localReplica.ReplicaChanges.AddEvents(eventsToCreateInDictionaryLocal, localEventDictionary);
            ThrowWhenCancelled();

            events.AddRange(localReplica.ReplicaChanges.AddEvents(eventsToCreateInDictionaryRemote, new Dictionary<string, Event>()));

            remoteReplica.SetGetEventsConfirmation();
            ThrowWhenCancelled();

            // Created events come first and existing local events last, so in GetEventsDictionary
            // an existing local event replaces a created local one with the same key.
            var localAndRemoteCreatedEvents = events.Concat(resultEntries.LocalEvents);
            var allEventsInDictionary = GetEventsDictionary(localAndRemoteCreatedEvents);

            List<ICompareEvent> compareEvents = new List<ICompareEvent>();
            // Every compare info must resolve to a saved event, with the local event preferred
            // over the remote one. A missing EventInfo or an unmatched key throws
            // InvalidOperationException after events have already been saved.
            foreach (ICompareInfo compareInfo in compareInfos)
            {
                ThrowWhenCancelled();

                Event next = null;

                if (compareInfo.EventInfo == null)
                {
                    throw new InvalidOperationException("Client event info was null ");
                }

                if (allEventsInDictionary.ContainsKey(compareInfo.EventInfo.PathKey))
                {
                    var evnt = allEventsInDictionary[compareInfo.EventInfo.PathKey];
                    if (evnt.Local != null)
                    {
                        next = evnt.Local;
                    }
                    else if (evnt.Remote != null)
                    {
                        next = evnt.Remote;
                    }
                }

                if (next != null)
                {
                    compareEvents.Add(new CompareEvent(next, compareInfo));
                }
                else
                {
                    throw new InvalidOperationException("event info path was not found in the events");
                }
            }
            return compareEvents;
        }
        /// <summary>
        /// An empty relative path means the root, so every event of that sync type is deleted;
        /// otherwise only those under the relative path are deleted.
        /// </summary>
        private void RemoveEventsByPathAndSyncType(IPath pPath, SyncPathType pSyncPathType)
        {
            if (pPath.Relative == "")
            {
                localReplica.ReplicaChanges.DeleteEventsBySyncType(pSyncPathType);
            }
            else
            {
                localReplica.ReplicaChanges.DeleteEventsRecursiveBySyncType(pPath.Relative, pSyncPathType);
            }
        }
        /// <summary>
        /// Holds at most one local and one remote event for a single path key.
        /// </summary>
        protected class EventCombo
        {
            public Event Local { get; set; }
            public Event Remote { get; set; }
        }

        /// <summary>
        /// Groups events by PathKey; for a repeated key and sync type the later event overwrites
        /// the earlier one. An event of any other sync type still creates an entry, with both slots
        /// null.
        /// </summary>
        private Dictionary<string, EventCombo> GetEventsDictionary(IEnumerable<Event> events)
        {
            Dictionary<string, EventCombo> eventComboDictionary = new Dictionary<string, EventCombo>();
            foreach (var evnt in events)
            {
                ThrowWhenCancelled();

                if (!eventComboDictionary.ContainsKey(evnt.PathKey))
                {
                    EventCombo eventCombo = new EventCombo()
                    {
                        Local = evnt.GetSyncType() == SyncPathType.Local ? evnt : null,
                        Remote = evnt.GetSyncType() == SyncPathType.Remote ? evnt : null
                    };
                    eventComboDictionary.Add(evnt.PathKey, eventCombo);
                }
                else
                {
                    if (evnt.GetSyncType() == SyncPathType.Local)
                    {
                        eventComboDictionary[evnt.PathKey].Local = evnt;
                    }
                    if (evnt.GetSyncType() == SyncPathType.Remote)
                    {
                        eventComboDictionary[evnt.PathKey].Remote = evnt;
                    }
                }
            }
            return eventComboDictionary;
        }

        /// <summary>
        /// Splits compare infos into events to create on the local and remote side. A conflict
        /// produces two copies with the conflict's local and remote event types and directions. A
        /// non-conflict goes only to the dictionary matching its own SyncType, and the first entry
        /// per key wins.
        /// </summary>
        private (Dictionary<string, IClientEventInfo> createLocalDictionary, Dictionary<string, IClientEventInfo> createRemoteDictionary) GetEventsToCreateList(List<ICompareInfo> eventsToCreate)
        {
            Dictionary<string, IClientEventInfo> createLocalDictionary = new Dictionary<string, IClientEventInfo>();
            Dictionary<string, IClientEventInfo> createRemoteDictionary = new Dictionary<string, IClientEventInfo>();
            foreach (var createInfo in eventsToCreate)
            {
                ThrowWhenCancelled();

                if (createInfo.IsConflict)
                {
                    if (!createLocalDictionary.ContainsKey(createInfo.EventInfo.PathKey))
                    {
                        ClientEventInfo localEventInfo = new ClientEventInfo(createInfo.EventInfo)
                        {
                            EventType = createInfo.ConflictTypes.LocalEventType,
                            SyncDirection = createInfo.ConflictTypes.LocalSyncDirection,
                            SyncType = SyncPathType.Local
                        };
                        createLocalDictionary.Add(createInfo.EventInfo.PathKey, localEventInfo);
                    }
                    else
                    {
                        log?.Info($"Local recursive changes has multiple keys. this should not be possible: {createInfo.EventInfo}");
                    }
                    if (!createRemoteDictionary.ContainsKey(createInfo.EventInfo.PathKey))
                    {
                        ClientEventInfo remoteEventInfo = new ClientEventInfo(createInfo.EventInfo)
                        {
                            EventType = createInfo.ConflictTypes.RemoteEventType,
                            SyncDirection = createInfo.ConflictTypes.RemoteSyncDirection,
                            SyncType = SyncPathType.Remote
                        };
                        createRemoteDictionary.Add(createInfo.EventInfo.PathKey, remoteEventInfo);
                    }
                    else
                    {
                        log?.Info($"Remote recursive changes has multiple keys. this should not be possible: {createInfo.EventInfo}");
                    }
                }
                else
                {
                    if (!createLocalDictionary.ContainsKey(createInfo.EventInfo.PathKey))
                    {
                        if (createInfo.EventInfo.SyncType == SyncPathType.Local)
                        {
                            createLocalDictionary.Add(createInfo.EventInfo.PathKey, createInfo.EventInfo);
                        }
                    }
                    else
                    {
                        log?.Info($"Local recursive changes has multiple keys. this should not be possible: {createInfo.EventInfo}");
                    }
                    if (!createRemoteDictionary.ContainsKey(createInfo.EventInfo.PathKey))
                    {
                        if (createInfo.EventInfo.SyncType == SyncPathType.Remote)
                        {
                            createRemoteDictionary.Add(createInfo.EventInfo.PathKey, createInfo.EventInfo);
                        }
                    }
                    else
                    {
                        log?.Info($"Remote recursive changes has multiple keys. this should not be possible: {createInfo.EventInfo}");
                    }
                }

            }
            return (createLocalDictionary, createRemoteDictionary);
        }

        /// <summary>
        /// Indexes events by PathKey, keeping the first event for each key and logging any later
        /// duplicate.
        /// </summary>
        private Dictionary<string, Event> GetEventsToIgnoreInCreation(List<Event> eventsToIgnore)
        {
            Dictionary<string, Event> eventDictionary = new Dictionary<string, Event>();
            foreach (var ignoreInfo in eventsToIgnore)
            {
                ThrowWhenCancelled();

                if (!eventDictionary.ContainsKey(ignoreInfo.PathKey))
                {
                    eventDictionary.Add(ignoreInfo.PathKey, ignoreInfo);
                }
                else
                {
                    log?.Info($"Recursive changes has multiple keys. this should not be possible: {ignoreInfo}");
                }
            }
            return eventDictionary;
        }
        /// <summary>
        /// No background work needs stopping, so cancellation is confirmed at once; running steps
        /// stop at their next ThrowWhenCancelled call.
        /// </summary>
        protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
        {
            confirmCancel.Confirm();
        }

        /// <summary>
        /// Replaces any earlier token; the new one takes effect at the next cancellation check.
        /// </summary>
        public void SetToken(CancellationToken token)
        {
            externalCancellationToken = token;
        }

        /// <summary>
        /// Throws if either the base state or the external token is cancelled. If the base
        /// cancellation has not started yet, it is started on a thread-pool task before rethrowing,
        /// so the base state follows the external token.
        /// </summary>
        public override void ThrowWhenCancelled()
        {
            try
            {
                base.ThrowWhenCancelled();
                externalCancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception)
            {
                // Starting Cancel only when the state is NotInitiated avoids launching a second
                // cancellation; the task is not awaited, so the exception is rethrown without
                // waiting for it.
                if (Status == CancellationState.NotInitiated)
                {
                    Task.Run(() => Cancel(new CancellationInfo(CALLER, "cancellation token expired")));
                }
                throw;
            }
        }
    }
}
