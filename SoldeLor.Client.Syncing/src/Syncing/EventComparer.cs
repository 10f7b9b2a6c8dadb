/*
 * Compares local and remote sync state for two kinds of input. Flat event lists are merged into
 * one compare event per path key. Recursive listings of nodes plus events become compare infos
 * sorted into local-only, remote-only and conflict groups. The recursive path keys nodes by
 * trimmed relative path, sends paths present on both sides through conflict detection, then lets
 * recorded events move each info to the side or conflict state they imply. Loops check a token set
 * through SetToken between items, and the async variants run the same synchronous work on the
 * thread pool.
 */
using IO;
using Logging;
using Problems.Sync;
using SoldeLor.Cancellation;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using SoldeLor.Event;
using SoldeLor.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Models = SoldeLor.DB.Models;

namespace SoldeLor.Syncing
{
    public partial class EventComparer : IEventComparer, ITokenCancelled
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(SoldeLor.Client.Syncing.SyncEventGatherer));
        /// <summary>
        /// Defaults to None, which is never cancelled, so without SetToken a comparison cannot be
        /// cancelled.
        /// </summary>
        private CancellationToken cancellationToken = CancellationToken.None;
        /// <summary>
        /// Optional progress log; every call goes through ?. so a null logger only silences these
        /// messages.
        /// </summary>
        private ILog syncLog;
        public bool IsCancelled => cancellationToken.IsCancellationRequested;
        public EventComparer(ILog externalLog)
        {
            syncLog = externalLog;
        }

        /// <summary>
        /// Called between items in the loops below, so cancellation takes effect at the next item
        /// rather than immediately.
        /// </summary>
        public void ThrowWhenCancelled()
        {
            if (IsCancelled)
                throw new OperationCanceledException();
        }

        /// <summary>
        /// Must be called before Compare or CompareAsync for cancellation to work; the token is
        /// stored on the instance, so it also governs later comparisons.
        /// </summary>
        public void SetToken(CancellationToken token)
        {
            cancellationToken = token;
        }

        /// <summary>
        /// Drops local-list events typed Remote that share a path with a remote event, then merges
        /// local events ahead of remote ones, so CompareEvents meets a path's local event first and
        /// uses it as the base that later events are weighed against.
        /// </summary>
        public List<ICompareEvent> Compare(NewPathEntries entries)
        {
            List<Models.Event> localEvents = entries.LocalEvents;
            List<Models.Event> remoteEvents = entries.RemoteEvents;
            syncLog?.Info("Start comparing new path entries...");
            RemoveOldRemoteEvents(remoteEvents, localEvents);
            List<Models.Event> events = new List<Models.Event>();
            events.AddRange(localEvents);
            events.AddRange(remoteEvents);
            syncLog?.Info("Find conflicts in new path entries...");
            List<ICompareEvent> conflicts = CompareEvents(events);
            syncLog?.Info("Finished comparing new path entries");
            return conflicts;
        }

        public List<ICompareInfo> Compare(RecursivePathEntries entries)
        {
            return Compare(entries, false);
        }

        /// <summary>
        /// With forceHasRecursiveEvent, paths on both sides that need no conflict are kept as local
        /// compare infos; without it such paths appear nowhere in the result. The result is local
        /// infos, then remote, then conflicts.
        /// </summary>
        public List<ICompareInfo> Compare(RecursivePathEntries entries, bool forceHasRecursiveEvent)
        {
            List<Models.Event> localEvents = entries.LocalEvents;
            List<Models.Event> remoteEvents = entries.RemoteEvents;
            List<INodeInfo> localNodes = entries.LocalNodes;
            List<INodeInfo> remoteNodes = entries.RemoteNodes;
            // Runs before the event dictionaries are built in ApplyExistingEventsToCompareInfo,
            // because it moves Remote-typed events out of localEvents into remoteEvents.
            AddRemoteEventsToTheCorrectLists(localEvents, remoteEvents);
            syncLog?.Info("Start comparing recursive path entries...");
            // Keys are trimmed relative paths compared culture-invariantly, so paths differing
            // only by what Trim removes collide.
            Dictionary<string, INodeInfo> localNodesDict = ConvertToDictionaryByPathKey(localNodes, PathOrigin.Client);
            Dictionary<string, INodeInfo> remoteNodesDict = ConvertToDictionaryByPathKey(remoteNodes, PathOrigin.Server);
            syncLog?.Info("Finding duplicates for conflict comparison...");
            // Lazily evaluated; it is first enumerated inside HandleConflicts, after both
            // dictionaries are complete.
            IEnumerable<KeyValuePair<string, INodeInfo>> duplicateNodes = FindDuplicateNodesByPathKey(localNodesDict, remoteNodesDict);

            // Non-conflict nodes
            List<INodeInfo> localSingle = localNodesDict.Where(kvp => !remoteNodesDict.ContainsKey(kvp.Key)).Select(kvp => kvp.Value).ToList();
            // A path on exactly one side cannot conflict and goes straight to a compare info for
            // that side.
            List<INodeInfo> remoteSingle = remoteNodesDict.Where(kvp => !localNodesDict.ContainsKey(kvp.Key)).Select(kvp => kvp.Value).ToList();
            List<INodeInfo> nodesToKeep = new List<INodeInfo>();


            // Get conflict CompareInfo List
            syncLog?.Info("Determining conflicting nodes...");
            List<ICompareInfo> conflicts = HandleConflicts(localNodesDict, remoteNodesDict, duplicateNodes, ref nodesToKeep, forceHasRecursiveEvent);

            syncLog?.Info("Converting recursive path entries to compare info...");
            // Kept nodes are local-side nodes, so they become Local infos with no separate remote
            // entry.
            if (forceHasRecursiveEvent && nodesToKeep.Count > 0) localSingle.AddRange(nodesToKeep);
            // convert to compare result
            List<ICompareInfo> remoteResult = GetCompareInfoFromNodes(remoteSingle, SyncPathType.Remote);
            List<ICompareInfo> localResult = GetCompareInfoFromNodes(localSingle, SyncPathType.Local);

            // Apply existing events
            syncLog?.Info("Prioritize existing events");
            // Mutates all three lists in place, moving infos between them, so it must run before
            // they are concatenated.
            ApplyExistingEventsToCompareInfo(localResult, remoteResult, conflicts, localEvents, remoteEvents);

            syncLog?.Info("Finished comparing recursive path entries");
            return localResult.Concat(remoteResult).Concat(conflicts).ToList();
        }

        /// <summary>
        /// Iterates the smaller dictionary and probes the larger, so each pair's Value is the local
        /// node when local has fewer or equal entries and the remote node otherwise;
        /// HandleConflicts looks both nodes up by key and passes this Value only as a third
        /// argument.
        /// </summary>
        private IEnumerable<KeyValuePair<string, INodeInfo>> FindDuplicateNodesByPathKey(Dictionary<string, INodeInfo> pLocalNodesDict, Dictionary<string, INodeInfo> pRemoteNodesDict)
        {
            // find common nodes, conflict marked
            return pLocalNodesDict.Count <= pRemoteNodesDict.Count
                ? pLocalNodesDict.Where(localNodeKv => pRemoteNodesDict.ContainsKey(localNodeKv.Key))
                : pRemoteNodesDict.Where(remoteNodeKv => pLocalNodesDict.ContainsKey(remoteNodeKv.Key));
        }

        private Dictionary<string, INodeInfo> ConvertToDictionaryByPathKey(List<INodeInfo> pNodes, PathOrigin pPathOrigin)
        {
            try
            {
                return pNodes.ToDictionary(x => SoldeLor.Utilities.RelativePathCompare.Trim(x.Path.Key), x => x, StringComparer.InvariantCulture);
            }
            catch (ArgumentException ex)
            {
                // ToDictionary throws ArgumentException on a repeated trimmed key; it is reported
                // as DuplicateNodesException tagged with the side passed in.
                throw new DuplicateNodesException(pPathOrigin, "");
            }
        }


        // Transform remote local events to remote events
        // inorder for comparisons to work correctly
        private void AddRemoteEventsToTheCorrectLists(List<Models.Event> localEvents, List<Models.Event> remoteEvents)
        {
            List<Models.Event> remotes = new List<Models.Event>();
            // Each Remote-typed event taken from the local list is added to remoteEvents only when
            // no remote event has the same exact PathKey; otherwise it is dropped and the remote
            // list's own event wins.
            List<Models.Event> remoteEventMarkedAsLocal = localEvents.Where(e => e.GetSyncType() == SyncPathType.Remote).ToList();
            localEvents.RemoveAll(e => e.GetSyncType() == SyncPathType.Remote);

            foreach (Models.Event remoteLocalEvent in remoteEventMarkedAsLocal)
            {
                ThrowWhenCancelled();
                Models.Event alreadyExistingRemoteEvent = remoteEvents.FirstOrDefault(re => re.PathKey == remoteLocalEvent.PathKey);
                if (alreadyExistingRemoteEvent == null) remotes.Add(remoteLocalEvent);
            }

            // Added after the loop so lookups see only the original remote events; two moved
            // events with the same key are therefore both added.
            remoteEvents.AddRange(remotes);
        }
        private Dictionary<string, Models.Event> ConvertToDictionaryByPathKey(List<Models.Event> pEvents)
        {
            // One event per trimmed key, the last in list order: events A then B for the same key
            // keep B.
            return pEvents.GroupBy(e => SoldeLor.Utilities.RelativePathCompare.Trim(e.PathKey))
                .ToDictionary(k => k.Key, v => v.Last());
        }

        /// <summary>
        /// Three passes, each collecting moves in side lists and applying them after its loop,
        /// because adding to or removing from a List while iterating it throws.
        /// </summary>
        private void ApplyExistingEventsToCompareInfo(List<ICompareInfo> localInfo, List<ICompareInfo> remoteInfo, List<ICompareInfo> conflictsInfo, List<Models.Event> localEvents, List<Models.Event> remoteEvents)
        {
            List<ICompareInfo> localToConflict = new List<ICompareInfo>();
            List<ICompareInfo> remoteToLocal = new List<ICompareInfo>();
            List<ICompareInfo> localToRemote = new List<ICompareInfo>();

            var localEventsDict = ConvertToDictionaryByPathKey(localEvents);
            var remoteEventsDict = ConvertToDictionaryByPathKey(remoteEvents);

            foreach (ICompareInfo localCompareInfo in localInfo)
            {
                // Both sides having events makes a conflict; only a local event keeps the info
                // local with that event type; only a remote event gives the info that event's
                // direction, sync type and event type and moves it to the remote list.
                bool localEventExists = localEventsDict.TryGetValue(localCompareInfo.EventInfo.PathKey, out Models.Event localEvent);
                bool remoteEventExists = remoteEventsDict.TryGetValue(localCompareInfo.EventInfo.PathKey, out Models.Event remoteEvent);

                if (localEventExists && remoteEventExists)
                {
                    localCompareInfo.SetConflict(new EventConflict(localEvent, remoteEvent));
                    localToConflict.Add(localCompareInfo);
                }
                else if (localEventExists)
                {
                    localCompareInfo.EventInfo.EventType = localEvent.GetEventType();
                }
                else if (remoteEventExists)
                {
                    localCompareInfo.EventInfo.SyncDirection = remoteEvent.GetSyncDirection();
                    localCompareInfo.EventInfo.SyncType = remoteEvent.GetSyncType();
                    localCompareInfo.EventInfo.EventType = remoteEvent.GetEventType();

                    localToRemote.Add(localCompareInfo);
                }
            }
            // A conflict already listed for the same path takes precedence; the info is then only
            // removed from the local list.
            foreach (var toConflict in localToConflict)
            {
                if (!conflictsInfo.Any(c => c.EventInfo.PathKey == toConflict.EventInfo.PathKey))
                {
                    conflictsInfo.Add(toConflict);
                }
                localInfo.Remove(toConflict);
            }


            // Remote compare Info
            localToConflict.Clear();
            foreach (ICompareInfo remoteCompareInfo in remoteInfo)
            {
                bool localEventExists = localEventsDict.TryGetValue(remoteCompareInfo.EventInfo.PathKey, out Models.Event localEvent);
                bool remoteEventExists = remoteEventsDict.TryGetValue(remoteCompareInfo.EventInfo.PathKey, out Models.Event remoteEvent);

                if (localEventExists && remoteEventExists)
                {
                    remoteCompareInfo.SetConflict(new EventConflict(localEvent, remoteEvent));
                    localToConflict.Add(remoteCompareInfo);
                }
                else if (remoteEventExists)
                {
                    remoteCompareInfo.EventInfo.EventType = remoteEvent.GetEventType();
                }
                else if (localEventExists)
                {
                    remoteCompareInfo.EventInfo.SyncDirection = localEvent.GetSyncDirection();
                    remoteCompareInfo.EventInfo.SyncType = localEvent.GetSyncType();
                    remoteCompareInfo.EventInfo.EventType = localEvent.GetEventType();

                    remoteToLocal.Add(remoteCompareInfo);
                }
            }

            // Cross-moves run only after both loops, so an info moved here is not examined again
            // by the other side's loop.
            foreach (var toRemote in localToRemote)
            {
                localInfo.Remove(toRemote);
                remoteInfo.Add(toRemote);
            }
            foreach (var toLocal in remoteToLocal)
            {
                remoteInfo.Remove(toLocal);
                localInfo.Add(toLocal);
            }

            foreach (var toConflict in localToConflict)
            {
                if (!conflictsInfo.Any(c => c.EventInfo.PathKey == toConflict.EventInfo.PathKey))
                {
                    conflictsInfo.Add(toConflict);
                }
                remoteInfo.Remove(toConflict);
            }


            // If one of them has no evnets -> set the conflict to the correct side
            List<ICompareInfo> conflictToRemote = new List<ICompareInfo>();
            List<ICompareInfo> conflictToLocal = new List<ICompareInfo>();
            // Re-checks every conflict, including those added above and those from
            // HandleConflicts: with events on both sides it is rebuilt from them; with an event on
            // one side only it is resolved, takes that event's fields and moves to that side; with
            // no events it stays a conflict unchanged.
            foreach (ICompareInfo conflictInfo in conflictsInfo)
            {
                bool localEventExists = localEventsDict.TryGetValue(conflictInfo.EventInfo.PathKey, out Models.Event localEvent);
                bool remoteEventExists = remoteEventsDict.TryGetValue(conflictInfo.EventInfo.PathKey, out Models.Event remoteEvent);

                if (localEventExists && remoteEventExists)
                {
                    conflictInfo.SetConflict(new EventConflict(localEvent, remoteEvent));
                }
                else if (remoteEventExists)
                {
                    conflictInfo.ResolveConflict();
                    conflictInfo.EventInfo.EventType = remoteEvent.GetEventType();
                    conflictInfo.EventInfo.SyncType = remoteEvent.GetSyncType();
                    conflictInfo.EventInfo.SyncDirection = remoteEvent.GetSyncDirection();
                    conflictToRemote.Add(conflictInfo);
                }
                else if (localEventExists)
                {
                    conflictInfo.ResolveConflict();
                    conflictInfo.EventInfo.EventType = localEvent.GetEventType();
                    conflictInfo.EventInfo.SyncType = localEvent.GetSyncType();
                    conflictInfo.EventInfo.SyncDirection = localEvent.GetSyncDirection();
                    conflictToLocal.Add(conflictInfo);
                }
            }

            foreach (var toLocal in conflictToLocal)
            {
                conflictsInfo.Remove(toLocal);
                // If that side already holds an info for the path, the resolved conflict is
                // dropped rather than duplicated.
                if (!localInfo.Any(l => l.EventInfo.PathKey == toLocal.EventInfo.PathKey))
                {
                    localInfo.Add(toLocal);
                }
            }
            foreach (var toRemote in conflictToRemote)
            {
                conflictsInfo.Remove(toRemote);
                if (!remoteInfo.Any(r => r.EventInfo.PathKey == toRemote.EventInfo.PathKey))
                {
                    remoteInfo.Add(toRemote);
                }
            }
        }


        public async Task<List<ICompareEvent>> CompareAsync(NewPathEntries entries)
        {
            // Runs the synchronous comparison on the thread pool; cancellation still comes only
            // from the token set with SetToken, and its OperationCanceledException surfaces
            // through the awaited task.
            return await Task.Run(() => Compare(entries));
        }

        public async Task<List<ICompareInfo>> CompareAsync(RecursivePathEntries entries)
        {
            // Goes through the overload that passes false for forceHasRecursiveEvent.
            return await Task.Run(() => Compare(entries));
        }

        #region Conflict
        /// <summary>
        /// Keys come from the intersection of both dictionaries, so both indexers find a node. A
        /// path that CreateConflictWhenNeeded does not turn into a conflict is kept, as its local
        /// node, only when isRecursive is set.
        /// </summary>
        private List<ICompareInfo> HandleConflicts(Dictionary<string, INodeInfo> pLocalNodesDict, Dictionary<string, INodeInfo> pRemoteNodesDict, IEnumerable<KeyValuePair<string, INodeInfo>> pConflictingNodes, ref List<INodeInfo> recursiveNodesToKeep, bool isRecursive)
        {
            List<ICompareInfo> conflicts = new List<ICompareInfo>();
            foreach (var conflictingNode in pConflictingNodes)
            {
                ThrowWhenCancelled();
                INodeInfo lNode = pLocalNodesDict[conflictingNode.Key];
                INodeInfo rNode = pRemoteNodesDict[conflictingNode.Key];
                if (CreateConflictWhenNeeded(lNode, rNode, conflictingNode.Value, out ICompareInfo conflict))
                {
                    conflicts.Add(conflict);
                }
                else if (isRecursive)
                {
                    recursiveNodesToKeep.Add(lNode);
                }
            }

            return conflicts;
        }
        #endregion

        #region Utility

        /// <summary>
        /// A key missing from a dictionary leaves that tuple element null.
        /// </summary>
        private (INodeInfo localNode, INodeInfo remoteNode) FindNodesByKeyInDicts(string pKey, Dictionary<string, INodeInfo> pLocalNodesDict, Dictionary<string, INodeInfo> pRemoteNodesDict)
        {
            pLocalNodesDict.TryGetValue(pKey, out INodeInfo lNode);
            pRemoteNodesDict.TryGetValue(pKey, out INodeInfo rNode);
            return (lNode, rNode);
        }

        /// <summary>
        /// Collects keys of local-list events typed Remote other than IgnoreEvents; for each remote
        /// event sharing such a key, those local-list events are removed so the remote list's own
        /// event stands for that path, while IgnoreEvents entries stay.
        /// </summary>
        private void RemoveOldRemoteEvents(List<Models.Event> remoteEvents, List<Models.Event> localEvents)
        {
            List<string> remoteMarkedAsLocal = localEvents.Where(e => e.GetSyncType() == SyncPathType.Remote && e.GetEventType() != EventType.IgnoreEvents).Select(e => e.PathKey).ToList();
            List<Models.Event> toRemove = new List<Models.Event>();

            foreach (Models.Event remoteEvent in remoteEvents)
            {
                ThrowWhenCancelled();
                var keyMarkedAsLocal = remoteMarkedAsLocal.FirstOrDefault(e => e == remoteEvent.PathKey);


                if (!string.IsNullOrEmpty(keyMarkedAsLocal))
                {
                    localEvents.RemoveAll(e => e.PathKey == keyMarkedAsLocal && e.GetSyncType() == SyncPathType.Remote && e.GetEventType() != EventType.IgnoreEvents);
                }
            }
        }

        /// <summary>
        /// Upload maps to Local and Download to Remote; events with any other direction keep their
        /// sync type.
        /// </summary>
        private void UpdateSyncTypes(List<Models.Event> events)
        {
            foreach (var e in events)
            {
                ThrowWhenCancelled();
                if (e.GetSyncDirection() == SyncDirection.Upload)
                {
                    e.SetSyncType(SyncPathType.Local);
                }
                else if (e.GetSyncDirection() == SyncDirection.Download)
                {
                    e.SetSyncType(SyncPathType.Remote);
                }
            }
        }
        /// <summary>
        /// Yields one compare event per exact PathKey, in no guaranteed order.
        /// </summary>
        private List<ICompareEvent> CompareEvents(List<Models.Event> events)
        {
            Dictionary<string, ICompareEvent> dctEvents = new Dictionary<string, ICompareEvent>();
            foreach (var e in events)
            {
                ThrowWhenCancelled();
                CreateOrUpdateCompareEvent(e, ref dctEvents);
            }

            return dctEvents.Select(e => e.Value).ToList();
        }
        /// <summary>
        /// The first event for a path creates the compare event, forced when it carries a
        /// direction; later events for that path never replace it but are merged through
        /// PrioritizeConflictEventDirectionBased.
        /// </summary>
        private void CreateOrUpdateCompareEvent(Models.Event @event, ref Dictionary<string, ICompareEvent> compareEvents)
        {
            ICompareEvent cEvent = null;
            if (compareEvents.ContainsKey(@event.PathKey))
            {
                cEvent = compareEvents[@event.PathKey];
            }

            if (cEvent != null)
            {
                PrioritizeConflictEventDirectionBased(cEvent, @event);
            }
            else
            {
                ICompareEvent newCEvent = new CompareEvent(@event);
                if (@event.GetSyncDirection() != SyncDirection.None)
                {
                    newCEvent.Force = true;
                }
                compareEvents.Add(@event.PathKey, newCEvent);
            }

        }



        private List<ICompareInfo> GetCompareInfoFromNodes(List<INodeInfo> nodes, SyncPathType pType)
        {
            List<ICompareInfo> ret = new List<ICompareInfo>();
            foreach (var node in nodes)
            {
                // Nodes carry no event, so each info starts undirected and low priority and relies
                // on ApplyExistingEventsToCompareInfo to pick up any recorded event.
                IClientEventInfo cei = new ClientEventInfo(node.Path, EventType.AddPaths, node.Type)
                {
                    EventType = EventType.ChecksumChanged, // force checksum change -> no db added event, therefore we can not rely on it -> compare with checksum
                    SyncDirection = SyncDirection.None,
                    SyncType = pType,
                    HighPriority = false
                };

                ret.Add(new CompareInfo(cei));
            }
            return ret;
        }

        /// <summary>
        /// Wraps each event as it is, with no merging by path and no forcing.
        /// </summary>
        private List<ICompareEvent> GetCompareEventsFromEvents(List<Models.Event> events, SyncPathType pType)
        {
            List<ICompareEvent> ret = new List<ICompareEvent>();
            foreach (var @event in events)
            {
                ret.Add(new CompareEvent(@event));
            }
            return ret;
        }

        /// <summary>
        /// Acts only when the two sync types differ; with the same type the existing event stays. A
        /// directed event beats an undirected one: existing Local/None plus incoming
        /// Remote/Download turns the existing into Remote/Download and forces it. Two undirected or
        /// two directed events become a conflict, and a directed existing event ignores an
        /// undirected incoming one.
        /// </summary>
        private void PrioritizeConflictEventDirectionBased(ICompareEvent compareEvent, Models.Event @event)
        {
            if (compareEvent.Event.GetSyncType() != @event.GetSyncType())
            {
                if (compareEvent.Event.GetSyncDirection() == SyncDirection.None)
                {
                    if (@event.GetSyncDirection() != SyncDirection.None)
                    {
                        compareEvent.Event.SetSyncType(@event.GetSyncType());
                        compareEvent.Event.SetSyncDirection(@event.GetSyncDirection());

                        compareEvent.Force = true;
                    }
                    else
                    {
                        // The first SetConflict argument is the existing event when it is
                        // Local-typed, otherwise the incoming one.
                        if (compareEvent.Event.GetSyncType() == SyncPathType.Local)
                        {
                            compareEvent.SetConflict(compareEvent.Event, @event);
                        }
                        else
                        {
                            compareEvent.SetConflict(@event, compareEvent.Event);
                        }
                    }
                }
                else
                {
                    if (@event.GetSyncDirection() != SyncDirection.None)
                    {
                        if (compareEvent.Event.GetSyncType() == SyncPathType.Local)
                        {
                            compareEvent.SetConflict(compareEvent.Event, @event);
                        }
                        else
                        {
                            compareEvent.SetConflict(@event, compareEvent.Event);
                        }
                    }
                }
            }
        }

        #endregion
    }


}
