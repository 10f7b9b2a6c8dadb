/*
 * Holds three client-side pieces for a local replica: an event supplier that starts loading the
 * replica's events, a file node filled from a file's attributes on disk, and file-system actions
 * that report each outcome as a boolean. ClientLocalFileNode converts times with
 * FilesystemActionsNew.ToUnix, so its values match the nodes that FilesystemActionsNew builds.
 */
using System;
using System.IO.Abstractions;
using System.Linq;
using IO;
using IO.filesystem;
using IO.Path;
using Logging;
using SoldeLor.Client.DB;
using SoldeLor.Client.Replica;
using SoldeLor.EventSuply;
using SoldeLor.FileSystem;
using SoldeLor.Replica;
using SoldeLor.Utils.Loading;

namespace SoldeLor.Client.EventSupply
{
    /// <summary>
    /// Makes the replica's events available: on start it loads the replica's event store in the
    /// background, which the sync jobs and the indexing wait for.
    /// </summary>
    public class ClientEventSupplier : IEventSupplier
    {
        private readonly IClientLocalReplica localReplica;
        private readonly ILog log;

        public ClientEventSupplier(IClientLocalReplica pLocalReplica, ILog pLog)
        {
            localReplica = pLocalReplica;
            log = pLog;
        }

        /// <summary>
        /// A load starts only when the replica is ILoadable and not yet loaded. Start returns
        /// without waiting for it, and a failed load is only logged.
        /// </summary>
        public void Start()
        {
            log?.Debug("Event supply started for " + localReplica.WorkspaceName);
            if (localReplica is ILoadable loadable && !loadable.IsLoaded)
            {
                // With OnlyOnFaulted the continuation runs only after a fault, not after success
                // or cancellation; t.Exception is the AggregateException of the load.
                loadable.LoadAsync().ContinueWith(t => log?.Error("Loading the events of " + localReplica.WorkspaceName + " failed", t.Exception),
                    System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Stopping only logs; it does not cancel a load that is already running.
        /// </summary>
        public void Stop()
        {
            log?.Debug("Event supply stopped for " + localReplica.WorkspaceName);
        }
    }
}

namespace SoldeLor.Client.Replica
{
    /// <summary>
    /// File node read from the local disk.
    /// </summary>
    public class ClientLocalFileNode : FileNode, ILocalFileNode
    {
        /// <summary>
        /// Sets only the root; every other node value stays at its default.
        /// </summary>
        public ClientLocalFileNode(IRootNode pRoot)
        {
            Root = pRoot;
        }

        public ClientLocalFileNode(IRootNode pRoot, IFileInfo pInfo) : this(pRoot)
        {
            // The path is made relative to the root's path, taken from the file's full name.
            Path = GlobalPathFactory.GetRootless().CreateFromAbsolutePath(pRoot.Path, pInfo.FullName);
            Size = pInfo.Length;
            // Times are stored as whole seconds since the Unix epoch in UTC.
            CreationTimeUtc = FilesystemActionsNew.ToUnix(pInfo.CreationTimeUtc);
            LastWriteTimeUtc = FilesystemActionsNew.ToUnix(pInfo.LastWriteTimeUtc);
            Hidden = (pInfo.Attributes & System.IO.FileAttributes.Hidden) != 0;
            ReadOnly = (pInfo.Attributes & System.IO.FileAttributes.ReadOnly) != 0;
        }

        /// <summary>
        /// Reads the file on disk at the root's path plus the relative path from pInfo. Only the
        /// hash comes from pInfo, and only when pInfo is a file node, because the hash is not read
        /// from disk.
        /// </summary>
        public ClientLocalFileNode(INodeInfo pInfo, IRootNode pRoot, IFileSystem pFileSystem)
            : this(pRoot, pFileSystem.FileInfo.FromFileName(GlobalPathFactory.GetRootless().CreateFromRelativePath(pRoot.Path, pInfo.Path.Relative).Absolute))
        {
            if (pInfo is IFileNode file)
                Hash = file.Hash;
        }
    }

    /// <summary>
    /// File system actions on nodes (their absolute paths) and on the paths given; each returns
    /// whether it succeeded.
    /// </summary>
    public class ClientFileSystemActions : IFileSystemActions
    {
        private readonly IFileSystem fileSystem = new System.IO.Abstractions.FileSystem();

        /// <summary>
        /// Catches every exception and reports it as false.
        /// </summary>
        private static bool Try(Action action)
        {
            try { action(); return true; }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Writes nothing; returns whether a file exists at the node's absolute path.
        /// </summary>
        public bool AddFile(IFileNode fileNode) => fileSystem.File.Exists(fileNode.Path.Absolute);
        public bool UpdateFile(string relativePath, IFileNode fileNode) => fileSystem.File.Exists(fileNode.Path.Absolute);
        /// <summary>
        /// Builds a FilesystemActionsNew on the node's root with no path factory; ApplyProperties
        /// does not use one.
        /// </summary>
        public bool UpdateFileProperties(string relativePath, IFileNode fileNode) => Try(() => new FilesystemActionsNew(fileNode.Root, fileSystem, null).ApplyProperties(fileNode));
        public bool RemoveFile(string relativePath, string newName) => RemoveFile(relativePath);
        /// <summary>
        /// The string goes to the file system unchanged, so a relative path resolves against the
        /// process's current directory. A missing file counts as success.
        /// </summary>
        public bool RemoveFile(string relativePath) => Try(() => { if (fileSystem.File.Exists(relativePath)) fileSystem.File.Delete(relativePath); });
        public bool AddDirectory(IDirectoryNode directoryNode) => Try(() => fileSystem.Directory.CreateDirectory(directoryNode.Path.Absolute));
        public bool UpdateDirectory(string relativePath, IDirectoryNode directoryNode) => fileSystem.Directory.Exists(directoryNode.Path.Absolute);
        public bool UpdateDirectoryProperties(string relativePath, IDirectoryNode directoryNode) => fileSystem.Directory.Exists(directoryNode.Path.Absolute);
        public bool RemoveDirectory(string relativePath, string newName) => RemoveDirectory(relativePath);
        /// <summary>
        /// Deletes the directory with all its contents; a missing directory counts as success.
        /// </summary>
        public bool RemoveDirectory(string relativePath) => Try(() => { if (fileSystem.Directory.Exists(relativePath)) fileSystem.Directory.Delete(relativePath, true); });
        public bool CalculateHash(string relativePath) => fileSystem.File.Exists(relativePath);
        /// <summary>
        /// True when either a file or a directory exists at the path.
        /// </summary>
        public bool NodeExists(string relativePath) => fileSystem.File.Exists(relativePath) || fileSystem.Directory.Exists(relativePath);
    }
}
