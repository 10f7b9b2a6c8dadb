/*
 * Walks the workspace folder, compares each node on disk with the archive, and collects New,
 * DataUpdated and Deleted events in a list. The archive is updated as each difference is found,
 * and the events go to replicaChanges once, at the end of a run. Index starts from the root, then
 * clears the pending paths and records the time; IndexPaths handles a given set of paths. Both
 * methods hold indexLock, so runs never overlap. PathsToIndex keeps pending paths in the database
 * and shares the database write lock with the archive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DB.Data.Connection;
using IO;
using IO.Path;
using Logging;
using Logging.Targets;
using SoldeLor.Archive;
using SoldeLor.Client.DB;
using SoldeLor.DB;
using SoldeLor.DB.Indexing;
using SoldeLor.Event;
using SoldeLor.Events;
using SoldeLor.FileSystem;
using SoldeLor.Index;
using SoldeLor.Indexing;

namespace SoldeLor.Client.Indexing
{
    /// <summary>
    /// Compares the workspace folder with the archive. What is on disk and not in the archive
    /// becomes a New event, a file whose size or write time changed a DataUpdated event, and what
    /// the archive has but the disk not a Deleted event (one for a whole deleted folder). The
    /// archive is brought up to date with the disk as it goes.
    /// </summary>
    public class ClientIndexer : IIndexer
    {
        private readonly ILog log;
        private readonly IRootNode root;
        private readonly IArchive archive;
        private readonly string workspaceName;
        private readonly IIndexInfo indexInfo;
        private readonly SoldeLor.Client.Filter.IPathFilter filter;
        private readonly IPathFactory pathFactory;
        private readonly IPathsToIndex pathsToIndex;
        private readonly IReplicaChanges replicaChanges;
        private readonly IFileSystemActionsNew fileSystem;
        /// <summary>
        /// Index and IndexPaths both take this lock. Index sets Busy only after it holds the lock,
        /// so a call still waiting does not show as Busy.
        /// </summary>
        private readonly object indexLock = new object();

        public ClientIndexer(LogGroup pLogs, IRootNode pRoot, IArchive pArchive, string pWorkspaceName, IIndexInfo pIndexInfo,
            SoldeLor.Client.Filter.IPathFilter pFilter, IPathFactory pPathFactory, IPathsToIndex pPathsToIndex,
            IReplicaChanges pReplicaChanges, ISqlLiteInfo pInfo, IFileSystemActionsNew pFileSystem)
        {
            // Falls back to the class logger when no log group is given or the group returns no
            // log.
            log = pLogs?.GetLog(LogTargets.IndexLog(pWorkspaceName)) ?? LogManager.GetClassLogger(typeof(ClientIndexer));
            root = pRoot;
            archive = pArchive;
            workspaceName = pWorkspaceName;
            indexInfo = pIndexInfo;
            filter = pFilter;
            pathFactory = pPathFactory;
            pathsToIndex = pPathsToIndex;
            replicaChanges = pReplicaChanges;
            fileSystem = pFileSystem;
        }

        public IndexStatus GetIndexStatus() => indexInfo.Status;

        public void Index()
        {
            lock (indexLock)
            {
                indexInfo.Status = IndexStatus.Busy;
                try
                {
                    var events = new List<INodeEvent>();
                    // An empty relative path is the workspace root. Its children are indexed; the
                    // root itself is never compared.
                    IndexChildren(pathFactory.CreateFromRelativePath(""), events);
                    // If the walk throws, Save and Clear are skipped, but archive changes already
                    // made stay. Those changes will then not be reported as events again on the
                    // next run.
                    Save(events);
                    // Pending paths are cleared only after a walk that succeeds.
                    pathsToIndex.Clear();
                    indexInfo.LastFullIndex = DateTime.UtcNow;
                    log?.Info($"Indexed [{workspaceName}]: {events.Count} change(s)");
                }
                finally
                {
                    // Runs on failure too, so a Done status does not mean the last index
                    // succeeded.
                    indexInfo.Status = IndexStatus.Done;
                }
            }
        }

        public Task IndexAsync() => Task.Run(() =>
        {
            // The exception is logged and not rethrown, so the returned task never faults.
            try { Index(); }
            catch (Exception e) { log?.Error("Indexing of " + workspaceName + " failed", e); }
        });

        public void IndexPath(IPath pPath) => IndexPaths(new List<IPath> { pPath });

        /// <summary>
        /// Indexes the given paths (and below folders); returns how many events it made.
        /// </summary>
        public int IndexPaths(IEnumerable<IPath> pPaths)
        {
            lock (indexLock)
            {
                var events = new List<INodeEvent>();
                foreach (var path in pPaths)
                {
                    // The root has an empty relative path and no node of its own, so it is handled
                    // like Index: only its children are indexed.
                    if (string.IsNullOrEmpty(path.Relative))
                        IndexChildren(path, events);
                    else
                        IndexNode(path, events);
                }
                Save(events);
                return events.Count;
            }
        }

        private void Save(List<INodeEvent> events)
        {
            // ToList enumerates the result so any work deferred in it runs now. The list itself is
            // discarded.
            if (events.Count > 0)
                replicaChanges.HandleEvents(events).ToList();
        }

        /// <summary>
        /// A path the filter returns true for is skipped, with everything beneath it. Without a
        /// filter, nothing is skipped.
        /// </summary>
        private bool Ignored(IPath path) => filter != null && filter.Filter(path.Relative);

        private void IndexNode(IPath path, List<INodeEvent> events)
        {
            if (Ignored(path))
                return;
            var node = fileSystem.GetNode(path);
            // The return value is not used; archived being null means the path is not in the
            // archive.
            archive.TryGetNode(path, out var archived);

            if (node == null)
            {
                if (archived == null)
                    return;
                // The event carries the archived node because there is none on disk. A deleted
                // folder gives one event, since RemoveDirectory drops its whole subtree before any
                // child is visited.
                events.Add(new NodeEvent(archived, EventType.Deleted, SyncPathType.Local));
                if (archived.Type == NodeType.Directory)
                    archive.RemoveDirectory(path);
                else
                    archive.RemoveFile(path);
                return;
            }

            // A change of type is reported as New rather than as Deleted plus New. For example, a
            // file replaced by a folder gives one New event, and the archive entry is overwritten.
            if (archived == null || archived.Type != node.Type)
            {
                events.Add(new NodeEvent(node, EventType.New, SyncPathType.Local));
                archive.AddOrUpdate(node);
            }
            else if (node is IFileNode file && archived is IFileNode old && (file.Size != old.Size || file.LastWriteTimeUtc != old.LastWriteTimeUtc))
            {
                events.Add(new NodeEvent(node, EventType.DataUpdated, SyncPathType.Local));
                archive.AddOrUpdate(node);
            }

            // A folder's children are walked even when the folder itself is unchanged.
            if (node.Type == NodeType.Directory)
                IndexChildren(path, events);
        }

        private void IndexChildren(IPath dir, List<INodeEvent> events)
        {
            var children = fileSystem.GetChildren(dir);
            foreach (var child in children)
                IndexNode(child.Path, events);
            var present = new HashSet<string>(children.Select(c => c.Path.Key));
            // Archived children no longer on disk are passed to IndexNode, where GetNode returns
            // null and a Deleted event follows. ToList takes a snapshot because IndexNode removes
            // entries from the archive. An ignored path is skipped there, so it gets no Deleted
            // event.
            foreach (var gone in archive.GetDirectoryChildren(dir).Where(a => !present.Contains(a.Path.Key)).ToList())
                IndexNode(gone.Path, events);
        }
    }

    public class ClientIndexInfo : IIndexInfo
    {
        public IndexStatus Status { get; set; } = IndexStatus.NotStarted;

        public DateTime LastFullIndex { get; set; }
    }

    /// <summary>
    /// Paths to index again, kept in the workspace database (PathsToIndex) until the next full
    /// index.
    /// </summary>
    public class PathsToIndex : IPathsToIndex
    {
        private readonly ISqlLiteInfo info;

        public PathsToIndex(ISqlLiteInfo pInfo)
        {
            info = pInfo;
        }

        public void Add(IPath pPath)
        {
            // Locking info serializes this write with other writers that lock the same
            // ISqlLiteInfo instance, such as ClientArchive.Persist.
            lock (info)
            using (var uow = new ClientUnitOfWork(info))
            {
                uow.PathsToIndex.Create(new IndexPath(pPath));
                uow.Complete();
            }
        }

        public List<string> GetAll()
        {
            using (var uow = new ClientUnitOfWork(info))
                return uow.PathsToIndex.GetAll().Select(p => p.Path).Distinct().ToList();
        }

        public void Clear()
        {
            lock (info)
            using (var uow = new ClientUnitOfWork(info))
            {
                uow.PathsToIndex.ClearIndexPaths();
                uow.Complete();
            }
        }
    }
}
