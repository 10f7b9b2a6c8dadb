/*
 * Ties together the parts of a workspace replica: the indexer and archive that detect local
 * changes, the event cache that must load first, and the file-system actions that apply changes
 * pulled from the server. A sync writes to disk first and then records the node read back from
 * disk in the archive, so the next index finds no difference and reports nothing. Downloads fetch
 * a file in chunks into a ".part" file in the temporary folder, and Place moves it into the
 * workspace and archives it with the remote hash. SyncRequest and SyncCancellationToken let a
 * running index and a cancellation hold back or stop sync work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using IPath = IO.Path.IPath;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccessControl.Client.Path;
using AccessControl.Path;
using DB.Data.Connection;
using IO;
using IO.Path;
using Logging;
using MelneVel.DornevioFile;
using Messaging.Enum;
using SoldeLor.Archive;
using SoldeLor.Client.Event;
using SoldeLor.Client.Indexing;
using SoldeLor.DB.Indexing;
using SoldeLor.DB.UnitOfWork;
using SoldeLor.Event;
using SoldeLor.EventSuply;
using SoldeLor.FileSystem;
using SoldeLor.Indexing;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using SoldeLor.Utils.Loading;

namespace SoldeLor.Client.Replica
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// What a vault needs to build its local replica.
    /// </summary>
    public class ClientLocalReplicaInitializer
    {
        public ISqlLiteInfo Info { get; set; }
        public IDirectoryInfo Root { get; set; }
        public Guid LocationId { get; set; }
        public string WorkspaceName { get; set; }
        public SoldeLor.Client.Filter.IPathFilter Filter { get; set; }
        public string TempDirectoryPath { get; set; }
        public IUnitOfWorkFactory UnitOfWorkFactory { get; set; }
    }

    /// <summary>
    /// The workspace folder on disk. Changes found by the indexer become events; nodes written
    /// by a sync are put in the archive first, so they do not come back as local changes. File
    /// data from the server is written to the temporary folder and then moved into place.
    /// </summary>
    public class ClientLocalReplica : IClientLocalReplica, ILoadable
    {
        /// <summary>
        /// One MiB per request. For example, a 2.5 MiB file takes three requests, with the last one
        /// covering 2097152 to 2621440.
        /// </summary>
        private const int ChunkSize = 1024 * 1024;

        private readonly ILog log;
        private readonly IFileSystemActionsNew fileSystem;
        private readonly IRootNode rootNode;
        private readonly string tempDirectoryPath;
        private readonly IPathPermissionUpdater permissionUpdater;
        /// <summary>
        /// Replaced through InitializeEventSupply and stopped in Dispose.
        /// </summary>
        private IEventSupplier eventSupplier;
        private IIdentifiable syncJob;

        public ClientLocalReplica(ClientLocalReplicaInitializer pInitializer, IRootNode pRoot, IPathFactory pPathFactory,
            IClientReplicaEvents pReplicaEvents, IClientReplicaChanges pReplicaChanges, IIndexer pIndexer, IArchive pArchive,
            IFileSystemActionsNew pFileSystem, IPathPermissionUpdater pPermissionUpdater, LogGroup pLogs)
        {
            WorkspaceName = pInitializer.WorkspaceName;
            DbInfo = pInitializer.Info;
            PathFilter = pInitializer.Filter;
            tempDirectoryPath = pInitializer.TempDirectoryPath;
            rootNode = pRoot;
            PathFactory = pPathFactory;
            ReplicaEvents = pReplicaEvents;
            ReplicaChanges = pReplicaChanges;
            Indexer = pIndexer;
            Archive = pArchive;
            fileSystem = pFileSystem;
            permissionUpdater = pPermissionUpdater;
            log = pLogs?.GetLog(Logging.Targets.LogTargets.SyncLog(WorkspaceName)) ?? LogManager.GetClassLogger(typeof(ClientLocalReplica));
            Root = new DirectoryNode(rootNode, PathFactory.CreateFromRelativePath(""));
        }

        public string WorkspaceName { get; }
        public CancellationToken SyncCancellationToken { get; set; }
        public IPathFactory PathFactory { get; }
        public IDirectoryNode Root { get; }
        /// <summary>
        /// Null when no permission updater was given.
        /// </summary>
        public IPathPermissions Permissions => permissionUpdater?.PathPermissionInstance;
        public IClientReplicaChanges ReplicaChanges { get; }
        /// <summary>
        /// Explicit interface member, so ILocalReplica callers get the same object under the base
        /// type.
        /// </summary>
        IReplicaChanges ILocalReplica.ReplicaChanges => ReplicaChanges;
        public IClientReplicaEvents ReplicaEvents { get; }
        public SoldeLor.Client.Filter.IPathFilter PathFilter { get; }
        public IIndexer Indexer { get; }
        public IArchive Archive { get; }
        public ISqlLiteInfo DbInfo { get; }

        #region ILoadable (the event cache)
        public event EventHandler<LoadedEventArgs> Loaded
        {
            // Handlers are attached directly to ReplicaEvents, so they are raised when the event
            // cache finishes loading.
            add { ReplicaEvents.Loaded += value; }
            remove { ReplicaEvents.Loaded -= value; }
        }
        public bool IsLoaded => ReplicaEvents.IsLoaded;
        public void Load() => ReplicaEvents.Load();
        public Task LoadAsync() => ReplicaEvents.LoadAsync();
        #endregion

        /// <summary>
        /// Creates the temporary folder, which the system ignores keep out of the sync.
        /// </summary>
        public void InitialiseFileSystemActions()
        {
            // Nothing is created for an empty path; NewTempFile then falls back to the system temp
            // folder.
            if (!string.IsNullOrEmpty(tempDirectoryPath))
                Directory.CreateDirectory(tempDirectoryPath);
        }

        public void SetSyncId(IIdentifiable pSyncJob) => syncJob = pSyncJob;

        /// <summary>
        /// A sync waits for a running index (the one a vault starts when it opens) up to a
        /// minute; it is refused if the index is still running then.
        /// </summary>
        public Tuple<bool, string> SyncRequest()
        {
            var until = DateTime.UtcNow.AddMinutes(1);
            // Polls every 200 ms. The loop returns at once when the index is not Busy, and it
            // stops early if the sync is cancelled.
            while (Indexer.GetIndexStatus() == IndexStatus.Busy && DateTime.UtcNow < until && !SyncCancellationToken.IsCancellationRequested)
                Thread.Sleep(200);
            // Checked again after the wait. A cancellation while the index is still Busy is
            // therefore refused at once, not granted.
            if (Indexer.GetIndexStatus() == IndexStatus.Busy)
                return new Tuple<bool, string>(false, "Indexing is running");
            return new Tuple<bool, string>(true, "");
        }

        public void InitializeEventSupply(IEventSupplier pEventSupplier)
        {
            // The old supplier is stopped before the new one starts. Passing null only stops the
            // old one.
            eventSupplier?.Stop();
            eventSupplier = pEventSupplier;
            eventSupplier?.Start();
        }

        public List<Event> GetNewEvents() => ReplicaEvents.GetNewEvents();

        public IPath GetIPathFromRelativePath(string pRelativePath) => PathFactory.CreateFromRelativePath(pRelativePath);

        public List<INodeInfo> GetChildNodes(List<IPath> pPaths) => pPaths.SelectMany(p => fileSystem.GetChildren(p)).ToList();

        public bool IndexReplicaEvents(List<IReplicaEvent> pEvents)
        {
            if (pEvents == null || pEvents.Count == 0)
                return false;
            // Keeps one path per path key, the first one seen. For example, three events on "a/f"
            // index that path once.
            var paths = pEvents.Select(e => e.Path).GroupBy(p => p.Key).Select(g => g.First()).ToList();
            // ClientIndexer returns the number of events, so true means at least one change was
            // found. With any other indexer, IndexEach returns the path count, so true for any
            // non-empty list.
            return ((Indexer as ClientIndexer)?.IndexPaths(paths) ?? IndexEach(paths)) > 0;
        }

        private int IndexEach(List<IPath> paths)
        {
            paths.ForEach(p => Indexer.IndexPath(p));
            return paths.Count;
        }

        /// <summary>
        /// The whole folder is indexed before each sync, once the event store has loaded.
        /// </summary>
        public (bool, IndexType) GetPreferredIndexMethod()
        {
            if (!IsLoaded)
                throw new CacheNotLoadedException("Events of " + WorkspaceName + " are not loaded yet");
            return (true, IndexType.WholeDrive);
        }

        public void IndexFullArchive() => Indexer.Index();

        public void IndexFullArchiveAsync() => Indexer.IndexAsync();

        public void ReindexPaths(List<IPath> pPaths)
        {
            // A null or empty list means a full index.
            if (pPaths == null || pPaths.Count == 0)
                Indexer.Index();
            else
                pPaths.ForEach(p => Indexer.IndexPath(p));
        }

        public void ReindexPath(IPath pPath) => Indexer.IndexPath(pPath);

        #region Node reads
        public bool TryGetFileNode(IPath pPath, out IFileNode pNode)
        {
            pNode = fileSystem.GetNode(pPath) as IFileNode;
            // Reuses the archived hash when size and write time match, which avoids reading the
            // file. Otherwise Hash is whatever GetNode set.
            if (pNode != null && Archive.TryGetNode(pPath, out var archived) && archived is IFileNode old
                && old.Size == pNode.Size && old.LastWriteTimeUtc == pNode.LastWriteTimeUtc)
                pNode.Hash = old.Hash;
            return pNode != null;
        }

        public bool TryGetDirectoryNode(IPath pPath, out IDirectoryNode pNode)
        {
            pNode = fileSystem.GetNode(pPath) as IDirectoryNode;
            return pNode != null;
        }

        public void GetNodes(List<IPath> pPaths, out List<INodeInfo> pNodes, out Dictionary<IPath, ResponseCode> pErrors)
        {
            pNodes = new List<INodeInfo>();
            pErrors = new Dictionary<IPath, ResponseCode>();
            foreach (var path in pPaths)
            {
                var node = fileSystem.GetNode(path);
                if (node == null)
                    pErrors[path] = ResponseCode.PathDoesntExist;
                else
                    pNodes.Add(node);
            }
        }

        public IFileNode CalculateFileHash(IPath pPath)
        {
            if (!TryGetFileNode(pPath, out var node))
                return null;
            // The hash is always computed from disk. It is archived only when size and write time
            // still match the archive, because archiving a changed file would hide the change from
            // the indexer, which compares those two values.
            node.Hash = fileSystem.ComputeHash(pPath);
            if (Archive.TryGetNode(pPath, out var archived) && archived is IFileNode old && old.Size == node.Size && old.LastWriteTimeUtc == node.LastWriteTimeUtc)
                Archive.AddOrUpdate(node);
            return node;
        }

        public NmdFileSignature GetFileSignature(IPath pPath) => NmdFileSignature.Create(pPath.Absolute);

        public NmdFileDelta GetFileDelta(IPath pPath, NmdFileSignature pSignature) => NmdFileDelta.Create(pSignature, pPath.Absolute);

        public byte[] ReadFileData(string pRelativePath, long pStartByte, long pStopByte) => fileSystem.Read(PathFactory.CreateFromRelativePath(pRelativePath), pStartByte, pStopByte);
        #endregion

        #region Changes made by a sync
        public void Delete(IPath pPath)
        {
            var node = fileSystem.GetNode(pPath);
            // A path missing on disk is treated as a file, so only its own archive entry is
            // removed, not a subtree.
            Delete(pPath, node?.Type ?? NodeType.File);
        }

        public void Delete(IPath pPath, NodeType pNodeType)
        {
            log?.Info($"Deleting local {pNodeType} {pPath.Relative}");
            // Disk first, then archive. If the disk delete throws, the archive entry stays and the
            // indexer still sees the node.
            fileSystem.Delete(pPath);
            if (pNodeType == NodeType.Directory)
                Archive.RemoveDirectory(pPath);
            else
                Archive.RemoveFile(pPath);
        }

        public void CreateParentsForNode(IPath pPath) => CreateParentsForNode(pPath, false);

        /// <summary>
        /// Creates the missing folders above the path; with pRegisterEvents they are left for
        /// the indexer to report, otherwise they are put in the archive.
        /// </summary>
        public void CreateParentsForNode(IPath pPath, bool pRegisterEvents)
        {
            var missing = new Stack<IPath>();
            // Walks upward until it reaches an existing ancestor or the root. For "a/b/c/f" with
            // only "a" on disk, it pushes "a/b/c" and then "a/b"; popping creates "a/b" first.
            for (var parent = pPath.Parent; parent != null && !string.IsNullOrEmpty(parent.Relative) && fileSystem.GetNode(parent) == null; parent = parent.Parent)
                missing.Push(parent);
            while (missing.Count > 0)
            {
                var dir = missing.Pop();
                fileSystem.CreateDirectory(dir);
                // The archive entry stops the indexer from reporting the folder as New. With
                // pRegisterEvents it is left out, so the next index reports it.
                if (!pRegisterEvents)
                    Archive.AddOrUpdate(new DirectoryNode(rootNode, dir));
            }
        }

        public void AddDirectory(IDirectoryNode pNode)
        {
            // Rebuilding the path with this replica's factory makes Absolute point under the local
            // root.
            var path = PathFactory.CreateFromRelativePath(pNode.Path.Relative);
            CreateParentsForNode(path);
            fileSystem.CreateDirectory(path);
            // Reads the folder back from disk so the archive holds the attributes the disk
            // actually has.
            Archive.AddOrUpdate(fileSystem.GetNode(path));
        }

        public void UpdateNode(INodeInfo pNode)
        {
            var path = PathFactory.CreateFromRelativePath(pNode.Path.Relative);
            var local = fileSystem.GetNode(path);
            if (local == null)
                return;
            local.Hidden = pNode.Hidden;
            local.ReadOnly = pNode.ReadOnly;
            if (local is IFileNode lf && pNode is IFileNode rf)
                lf.LastWriteTimeUtc = rf.LastWriteTimeUtc;
            fileSystem.ApplyProperties(local);
            // Reads the node back after applying the properties so the archive matches the disk
            // and the indexer sees no change.
            Archive.AddOrUpdate(fileSystem.GetNode(path));
        }

        public void AddFile(IFileNode pNode, IRemoteReplica pRemote) => Download(pNode, pRemote);

        public void UpdateFile(IFileNode pNode, IRemoteReplica pRemote) => Download(pNode, pRemote);

        public void UpdateFileRsync(IFileNode pNode, IRemoteReplica pRemote, NmdFileDelta pDelta)
        {
            var path = PathFactory.CreateFromRelativePath(pNode.Path.Relative);
            var temp = NewTempFile();
            // The current local file is the base for the delta, and the result is written to the
            // temporary file, not in place.
            pDelta.Apply(path.Absolute, temp);
            Place(temp, pNode, path);
        }

        private void Download(IFileNode pNode, IRemoteReplica pRemote)
        {
            var path = PathFactory.CreateFromRelativePath(pNode.Path.Relative);
            CreateParentsForNode(path);
            var temp = NewTempFile();
            using (var output = File.Create(temp))
            {
                // A zero-size file runs no iterations, so an empty file is placed.
                for (long start = 0; start < pNode.Size; start += ChunkSize)
                {
                    // Checked before each chunk, so a cancel stops within one chunk. The exception
                    // propagates and Place is not reached.
                    SyncCancellationToken.ThrowIfCancellationRequested();
                    // The stop offset is exclusive and becomes the next start. The last chunk is
                    // cut at the file size.
                    var stop = Math.Min(pNode.Size, start + ChunkSize);
                    var data = pRemote.GetFileData(path.Relative, start, stop);
                    output.Write(data, 0, data.Length);
                    // Reports the number of bytes fetched so far, not the size of this chunk.
                    SyncProgressDelegator.Instance.Report(path.Relative, SyncDataDirection.Download, stop);
                }
            }
            Place(temp, pNode, path);
        }

        private void Place(string temp, IFileNode pNode, IPath path)
        {
            // Carries the remote attributes and times for the placed file.
            var target = new FileNode(rootNode, path)
            {
                Hidden = pNode.Hidden,
                ReadOnly = pNode.ReadOnly,
                LastWriteTimeUtc = pNode.LastWriteTimeUtc,
                CreationTimeUtc = pNode.CreationTimeUtc
            };
            fileSystem.PlaceFile(temp, target);
            // The archive is updated only if a file node can be read back from the target path.
            if (fileSystem.GetNode(path) is IFileNode written)
            {
                // The remote hash is stored without reading the file, while size and times come
                // from disk, so the indexer finds the entry unchanged.
                written.Hash = pNode.Hash;
                Archive.AddOrUpdate(written);
            }
        }

        private string NewTempFile()
        {
            var dir = string.IsNullOrEmpty(tempDirectoryPath) ? System.IO.Path.GetTempPath() : tempDirectoryPath;
            Directory.CreateDirectory(dir);
            // The "N" format gives 32 hex digits without dashes, so each download gets its own
            // file name.
            return System.IO.Path.Combine(dir, Guid.NewGuid().ToString("N") + ".part");
        }
        #endregion

        public void Dispose()
        {
            // Only the event supplier is stopped; no other component is disposed here.
            eventSupplier?.Stop();
        }

        public override string ToString() => "Local replica [" + WorkspaceName + "]";
    }
}
