/*
 * Collects what a sync run needs from the local replica and an optional remote replica: new events
 * and, for a recursive pass, full node listings as well. Public methods set IsGathering, run a
 * private gather and clear the flag in a finally block; the async forms run the same method on the
 * thread pool. Each gather starts its fetches as tasks and blocks on Task.WaitAll under the local
 * replica's token. Fetched events are normalised and given a default sync type, status, direction
 * and recursive mode, then passed through the local replica's PathFilter when one is set.
 * Cancellation is checked against every token held in cancellationTokens.
 */
using SoldeLor.Cancellation;
using SoldeLor.Syncing;
using IO.Filter;
using SoldeLor.DB;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using SoldeLor.Client.Replica;
using SoldeLor.Replica;
using IO.Path;
using IO;
using SoldeLor.DB.Models;
using Logging;

namespace SoldeLor.Client.Syncing
{
    /// <summary>
    /// Handles event fetching on both local and remote replica.
    /// </summary>
    /// 
    public class SyncEventGatherer : ISyncEventGatherer
    {
        /// <summary>
        /// Optional. Every use of it is null-conditional, so when no log is passed the progress
        /// messages are skipped.
        /// </summary>
        private readonly ILog syncLog;

        private readonly IClientLocalReplica localReplica;
        /// <summary>
        /// May be null. In that case remote events and remote nodes come back as empty lists, and
        /// only the local token is watched.
        /// </summary>
        private readonly IClientRemoteReplica remoteReplica;

        /// <summary>
        /// Set only around the synchronous gather methods and reset in their finally blocks, so it
        /// reads false again after a gather throws.
        /// </summary>
        public bool IsGathering { get; set; }
        /// <summary>
        /// Checks if any of the cancellation tokens are cancelled
        /// </summary>
        public bool IsCancelled => cancellationTokens.Any(s => s.IsCancellationRequested);
        /// <summary>
        /// Replaced in the constructor by the replica tokens, and SetToken appends further ones.
        /// IsCancelled is true as soon as any one of them is cancelled.
        /// </summary>
        private readonly List<System.Threading.CancellationToken> cancellationTokens = new List<System.Threading.CancellationToken>();

        /// <summary>
        /// local must not be null: its token is read here, and every gather uses it.
        /// </summary>
        public SyncEventGatherer(IClientLocalReplica local, IClientRemoteReplica remote, ILog externalLog = null)
        {
            localReplica = local;
            remoteReplica = remote;
            if (remoteReplica != null)
            {
                cancellationTokens = new List<System.Threading.CancellationToken>() { localReplica.SyncCancellationToken, remoteReplica.SyncCancellationToken };
            }
            else
            {
                cancellationTokens = new List<System.Threading.CancellationToken>() { localReplica.SyncCancellationToken };
            }
            syncLog = externalLog;
        }

        /// <summary>
        /// Adds another token to watch. It affects the ThrowWhenCancelled checks but not the
        /// Task.WaitAll and Task.Run calls, which use only the local replica's token.
        /// </summary>
        public void SetToken(System.Threading.CancellationToken token)
        {
            this.cancellationTokens.Add(token);
        }

        /// <summary>
        /// Called once per event and once per directory level, so a cancel takes effect between
        /// items rather than inside a replica call. It throws a plain OperationCanceledException
        /// with no token attached.
        /// </summary>
        public void ThrowWhenCancelled()
        {
            if (IsCancelled)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Blocks until local and remote events and both node trees under path are fetched. A
        /// cancelled wait or a failed fetch propagates to the caller unchanged.
        /// </summary>
        public RecursivePathEntries GetRecursiveEventsFromPath(IPath path)
        {
            syncLog?.Info("Looking for changes...");

            try
            {
                IsGathering = true;
                return GetEventsForAllNodeInPath(path);
            }
            catch
            {
                throw;
            }
            finally
            {
                IsGathering = false;
            }
        }

        public NewPathEntries GetNewEventsFromPath(IPath path)
        {
            syncLog?.Info("Looking for changes...");
            try
            {
                IsGathering = true;
                return GetChangesAsEventsFromPath(path);
            }
            catch
            {
                throw;
            }
            finally
            {
                IsGathering = false;
            }
        }

        /// <summary>
        /// Runs the blocking gather on a thread-pool thread, so its exceptions surface when the
        /// returned task is awaited.
        /// </summary>
        public async Task<RecursivePathEntries> GetRecursiveEventsFromPathAsync(IPath path)
        {
            return await Task.Run(() => this.GetRecursiveEventsFromPath(path));
        }

        public async Task<NewPathEntries> GetNewEventsFromPathAsync(IPath path)
        {
            return await Task.Run(() => this.GetNewEventsFromPath(path));
        }

        /// <summary>
        /// All four fetches are started before any is waited on, so the event reads and the tree
        /// walks overlap. The results are read only after WaitAll, when every task has finished, so
        /// .Result does not block. If the local token is cancelled, WaitAll throws
        /// OperationCanceledException while the tasks may still be running.
        /// </summary>
        private RecursivePathEntries GetEventsForAllNodeInPath(IPath path)
        {

            var localEventsTask = GetLocalEvents(path);
            var remoteEventsTask = GetRemoteEvents(path);
            var remoteNodesTask = GetRemoteNodes(path);
            var localNodesTask = GetLocalNodes(path);
            // Waits with the local replica's token only. The remote token and any tokens added by
            // SetToken are checked inside the fetches, not here.
            Task.WaitAll(new Task[]
            {
                localEventsTask,
                remoteEventsTask,
                remoteNodesTask,
                localNodesTask
            }, localReplica.SyncCancellationToken);


            var localEvents = localEventsTask.Result;
            var remoteEvents = remoteEventsTask.Result;
            var remoteNodes = remoteNodesTask.Result;
            var localNodes = localNodesTask.Result;

            return new RecursivePathEntries
            {
                LocalEvents = localEvents,
                RemoteEvents = remoteEvents,
                LocalNodes = localNodes,
                RemoteNodes = remoteNodes
            };
        }

        /// <summary>
        /// Fetches events only, without nodes. Local directory events whose recursive mode is
        /// neither Ignore nor None are then moved out of LocalEvents into RecursivePaths, keyed by
        /// the event's path as an IPath and holding its event type and mode. Example: a local
        /// Directory event for docs with such a mode lands under the docs key and leaves
        /// LocalEvents, while a file event with the same mode stays.
        /// </summary>
        private NewPathEntries GetChangesAsEventsFromPath(IPath path)
        {

            var localEventsTask = GetLocalEvents(path);
            var remoteEventsTask = GetRemoteEvents(path);

            Task.WaitAll(new Task[]
            {
                localEventsTask,
                remoteEventsTask
            }, localReplica.SyncCancellationToken);


            var localEvents = localEventsTask.Result;
            var remoteEvents = remoteEventsTask.Result;

            // Runs after the defaults are applied in GetLocalEvents, so an event with an empty
            // mode counts as Ignore and is kept in LocalEvents, as is one with mode None.
            var recursiveEvents = localEvents.Where(e =>
                e.GetRecursiveMode() != RecursiveMode.Ignore && e.GetRecursiveMode() != RecursiveMode.None && e.GetNodeType() == NodeType.Directory).ToList();

            // ToDictionary throws ArgumentException if two of these events map to IPath keys that
            // compare equal.
            var recursivePaths = recursiveEvents.Select(e =>
            {
                var recursivePath = localReplica.GetIPathFromRelativePath(e.Path);
                var info = new RecursivePathInfo
                {
                    EventType = e.GetEventType(),
                    Mode = e.GetRecursiveMode()
                };

                return new KeyValuePair<IPath, RecursivePathInfo>(recursivePath, info);
            }).ToDictionary(k => k.Key, v => v.Value);

            // Runs after the dictionary is built from the same list. Remote events are never
            // moved, whatever their mode.
            recursiveEvents.ForEach(e => localEvents.Remove(e));


            return new NewPathEntries
            {
                LocalEvents = localEvents,
                RemoteEvents = remoteEvents,
                RecursivePaths = recursivePaths
            };
        }

        /// <summary>
        /// Takes every new remote event, whatever path is asked for; only local events are narrowed
        /// to the path. Copied, Moved and Renamed events are rewritten to New here.
        /// </summary>
        private async Task<List<SoldeLor.DB.Models.Event>> GetRemoteEvents(IPath path)
        {
            // With no remote replica this returns an empty list, so the remote side contributes
            // nothing.
            if (remoteReplica == null) return new List<SoldeLor.DB.Models.Event>();
            syncLog?.Info("Fetching remote events...");
            var result = remoteReplica.GetNewEvents();

            result.ForEach(change =>
            {
                // Checked for each event, so a cancel can stop normalisation part way through the
                // list; nothing is returned in that case.
                ThrowWhenCancelled();

                change.Path = PathHelper.NormalizeRelativePath(
                    change.Path
                    );
                // PathKey is the lower-cased form of the normalised path, so keys match regardless
                // of case. For example, the path Docs/A.txt gives the key docs/a.txt.
                change.PathKey = change.Path.ToLower();


                change.Parent = PathHelper.NormalizeRelativePath(
                    change.Parent
                    );
                {
                    switch (change.EventType)
                    {
                        case COPIED:
                        case MOVED:
                        case RENAMED:
                            change.EventType = NEW;
                            break;
                    }
                }

                if (string.IsNullOrEmpty(change.SyncType))
                {
                    change.SetSyncType(SyncPathType.Remote);
                }

                if (change.Parent == null)
                {
                    change.Parent = "";
                }

                if (string.IsNullOrEmpty(change.SyncStatus))
                {
                    change.SetSyncStatus(SoldeLor.DB.SyncStatus.ToSync);
                }

                // A stored None counts as unset here, unlike in GetLocalEvents, where only an
                // empty direction is replaced.
                if (string.IsNullOrEmpty(change.SyncDirection) || change.GetSyncDirection() == SoldeLor.DB.SyncDirection.None)
                {
                    // Remote events default to RemoteToLocal; with a direction, as local events
                    // have, a change on both sides meets as a conflict.
                    change.SetSyncDirection(SoldeLor.DB.SyncDirection.Download);
                }


                if (string.IsNullOrEmpty(change.RecursiveMode))
                {
                    change.SetRecursiveMode(RecursiveMode.Ignore);
                }
            }
            );

            syncLog?.Info($"Fetched {result.Count} remote events");

            // With no PathFilter set, the list is returned unfiltered. Filtering runs after the
            // defaults are applied, so the filter sees normalised paths.
            return localReplica.PathFilter?.Filter(result) ?? result;
        }

        /// <summary>
        /// Reads the local replica on the thread pool and keeps only events under path. It then
        /// normalises each event and fills empty fields with local defaults: Local type, ToSync,
        /// Upload and Ignore.
        /// </summary>
        private async Task<List<SoldeLor.DB.Models.Event>> GetLocalEvents(IPath path)
        {
            syncLog?.Info("Fetching local events...");
            var result = await Task.Run(() => localReplica.GetNewEvents());

            // An empty key stands for the whole replica, so nothing is dropped. Otherwise the key
            // goes through EnsurePathEndsWithDirectorySeparatorIfNotEmpty before the prefix test.
            // That test uses PathKey as the replica returned it, before the loop below recomputes
            // it.
            if (!string.IsNullOrEmpty(path.Key))
            {
                result = result.Where(le => le.PathKey.StartsWith(path.Key.EnsurePathEndsWithDirectorySeparatorIfNotEmpty()))
                    .ToList();
            }

            result.ForEach(change =>
            {
                ThrowWhenCancelled();

                change.Path = PathHelper.NormalizeRelativePath(
                    change.Path
                    );

                change.Parent = PathHelper.NormalizeRelativePath(
                    change.Parent
                    );

                change.PathKey = change.Path.ToLower();

                if (string.IsNullOrEmpty(change.SyncType))
                {
                    change.SetSyncType(SyncPathType.Local);
                }

                if (change.Parent == null)
                {
                    change.Parent = "";
                }

                if (string.IsNullOrEmpty(change.SyncStatus))
                {
                    change.SetSyncStatus(SoldeLor.DB.SyncStatus.ToSync);
                }

                // Only an empty direction is replaced here; a stored None stays None.
                if (string.IsNullOrEmpty(change.SyncDirection))
                {
                    change.SetSyncDirection(SoldeLor.DB.SyncDirection.Upload);
                }

                if (string.IsNullOrEmpty(change.RecursiveMode))
                {
                    change.SetRecursiveMode(RecursiveMode.Ignore);
                }
            }
            );

            syncLog?.Info($"Fetched {result.Count} local events");
            return localReplica.PathFilter?.Filter(result) ?? result;
        }

        /// <summary>
        /// Walks the remote tree breadth-first. Each pass lists the children of all current parents
        /// in one request, and the directories among them become the next pass's parents; the walk
        /// stops when a pass yields no directory. The start path itself is not added. Example: a
        /// root holding directory A and file f gives [A, f] in pass one, then A's children in pass
        /// two.
        /// </summary>
        private async Task<List<INodeInfo>> GetRemoteNodes(IPath path)
        {
            var parentPaths = new List<IPath> { path };
            var nodes = new List<INodeInfo>();

            syncLog?.Info("Fetching remote nodes...");

            while (parentPaths.Count > 0)
            {
                ThrowWhenCancelled();
                syncLog?.Info($"Gathering remote childs nodes fom {parentPaths.Count} parent node(s)");

                var childNodes = await GetRemoteChildNodes(parentPaths);

                // Built from the filtered child list, so a directory excluded by PathFilter is not
                // descended into.
                var newParentPaths = childNodes
                    .Where(n => n.Type == NodeType.Directory)
                    .Select(n => n.Path);

                // newParentPaths is a lazy query over childNodes, not over parentPaths, so
                // clearing first does not empty it. Any parents that GetRemoteChildNodes removed
                // on a retry are discarded here as well.
                parentPaths.Clear();
                parentPaths.AddRange(newParentPaths);

                nodes.AddRange(childNodes);
            }
            syncLog?.Info($"Fetched {nodes.Count} remote nodes...");

            return nodes;
        }

        /// <summary>
        /// A remote listing of the wrong kind is not an error: DirectoryNotFound gives an empty
        /// result, and a failure that names problem paths drops those parents and retries with the
        /// rest. One that names none of the parents is thrown.
        /// </summary>
        private async Task<List<INodeInfo>> GetRemoteChildNodes(List<IPath> parentPaths)
        {
            List<INodeInfo> remoteNodes = new List<INodeInfo>();

            // With no remote replica every level is empty, so GetRemoteNodes stops after one pass.
            if (remoteReplica == null) return remoteNodes;

            try
            {
                var nodes =
                    await
                        Task.Run(() => remoteReplica.GetChildNodes(parentPaths), localReplica.SyncCancellationToken);

                remoteNodes = localReplica.PathFilter?.Filter(nodes) ?? nodes;
            }
            catch (Exception ex)
            {
                // Unwraps an AggregateException to its first inner exception so that a
                // SyncException raised inside the task can be matched. Only that first exception
                // is inspected.
                if (ex is AggregateException)
                {
                    ex = ((AggregateException)ex).Flatten().InnerException;
                }

                if (ex is global::Messaging.SyncException syncException)
                {
                    // Returns an empty list for every parent in this request, so the walk gets no
                    // nodes or deeper levels from any of them.
                    if (syncException.Code == global::Messaging.Enum.ResponseCode.DirectoryNotFound)
                    {
                        return remoteNodes;
                    }
                    else
                    {
                        if (syncException.ProblemPaths != null && syncException.ProblemPaths.Count > 0)
                        {
                            var problemPaths = syncException.ProblemPaths.Keys
                                .Select(k => k.NormalizeRelativePath());
                            // Paths are compared by their normalised relative form. Each retry
                            // removes at least the named parents; a failure that names none of
                            // them is thrown, as a retry with the same list would fail again.
                            if (parentPaths.RemoveAll(p => problemPaths.Contains(p.Relative)) == 0)
                            {
                                throw;
                            }
                            // RemoveAll changes the caller's list, so the retry works on the
                            // shortened list. Example: parents [a, b, c] with b named give a retry
                            // with [a, c]. If every parent was named, the list is empty and the
                            // empty result is returned without a retry.
                            if (parentPaths.Count > 0)
                            {
                                // The recursion ends because each round removes at least one
                                // parent. Its result replaces the empty list.
                                remoteNodes = await this.GetRemoteChildNodes(parentPaths);
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    throw;
                }
            }

            return remoteNodes;
        }

        /// <summary>
        /// Same breadth-first walk as GetRemoteNodes, run over the local replica; any listing
        /// failure ends the whole walk with an exception.
        /// </summary>
        private async Task<List<INodeInfo>> GetLocalNodes(IPath path)
        {
            var parentPaths = new List<IPath> { path };
            var nodes = new List<INodeInfo>();

            syncLog?.Info("Fetching local nodes...");

            while (parentPaths.Count > 0)
            {
                ThrowWhenCancelled();
                syncLog?.Info($"Gathering local childs nodes fom {parentPaths.Count} parent node(s)");
                var childNodes = await GetLocalChildNodes(parentPaths);
                var newParentPaths = childNodes
                    .Where(n => n.Type == NodeType.Directory)
                    .Select(n => n.Path);

                parentPaths.Clear();
                parentPaths.AddRange(newParentPaths);

                nodes.AddRange(childNodes);
            }
            syncLog?.Info($"Fetched {nodes.Count} local nodes");
            return nodes;
        }

        /// <summary>
        /// Any failure is logged and thrown, so an unreadable directory level fails the walk
        /// instead of ending it with the nodes below it missing.
        /// </summary>
        private async Task<List<INodeInfo>> GetLocalChildNodes(List<IPath> parentPaths)
        {
            List<INodeInfo> localNodes = new List<INodeInfo>();

            try
            {
                var nodes =
                    await
                        Task.Run(() => localReplica.GetChildNodes(parentPaths), localReplica.SyncCancellationToken);

                // Filtering here also keeps excluded directories out of the next level.
                localNodes = localReplica.PathFilter?.Filter(nodes) ?? nodes;
            }
            catch (Exception ex)
            {
                // Logged at Info through the static class logger rather than syncLog, then
                // rethrown unchanged.
                log?.Info($"Gathering child nodes failed", ex);
                throw;
            }

            return localNodes;
        }


        /// <summary>
        /// Compared against the remote event type strings in GetRemoteEvents; events of these kinds
        /// are rewritten to NEW.
        /// </summary>
        private const string COPIED = "Copied";
        private const string MOVED = "Moved";
        private const string RENAMED = "Renamed";
        private const string NEW = "New";

        private static readonly ILog log = LogManager.GetClassLogger(typeof (SyncEventGatherer));
    }
}
