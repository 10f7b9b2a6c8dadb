/*
 * Keeps one job's known local and remote nodes in four maps, split by side and by file or
 * directory, keyed by the path key each node carries. The add methods pick the map from the node's
 * Type and replace any earlier entry with the same key. The range adds feed nodes through them one
 * at a time. The get methods look a path up under the same per-map lock and return null when it is
 * missing.
 */
using IO;
using IO.Path;
using System.Collections.Generic;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Per-job node cache keyed by each node's own Path.Key rather than by a separate path
    /// argument.
    /// </summary>
    public class SyncNodeCache : ISyncNodeCache
    {
        /// <summary>
        /// Passed to each RemoteFileNode or RemoteDirectoryNode built from a JsonNodeInfo, and set
        /// only in the constructor.
        /// </summary>
        private IRootNode root;
        /// <summary>
        /// Each map is also its own lock object, so writes to different maps from different threads
        /// do not wait on each other.
        /// </summary>
        private Dictionary<string, IFileNode> localFileNodes = new Dictionary<string, IFileNode>();
        private Dictionary<string, IDirectoryNode> localDirectoryNodes = new Dictionary<string, IDirectoryNode>();
        private Dictionary<string, IFileNode> remoteFileNodes = new Dictionary<string, IFileNode>();
        private Dictionary<string, IDirectoryNode> remoteDirectoryNodes = new Dictionary<string, IDirectoryNode>();

        public SyncNodeCache(IRootNode root)
        {
            this.root = root;
        }

        /// <summary>
        /// Reads the four maps without taking their locks, and a path cached both locally and
        /// remotely counts twice.
        /// </summary>
        public int Count => localFileNodes.Count + localDirectoryNodes.Count + remoteFileNodes.Count + remoteDirectoryNodes.Count;

        /// <summary>
        /// Only File and Directory nodes are stored. A JsonNodeInfo is always wrapped in a Remote
        /// node, and any other type that matches neither interface is stored as null.
        /// </summary>
        public void AddLocal(INodeInfo node)
        {
            if (node.Type == NodeType.File)
            {
                IFileNode FileNode = null;  // RemoteFileNode
                if (node is IFileNode)
                    FileNode = node as IFileNode;
                // This runs after the interface check, so a JsonNodeInfo that also implements
                // IFileNode is still wrapped.
                if (node is JsonNodeInfo)
                    FileNode = new RemoteFileNode(root, node as JsonNodeInfo);
                // The lock is per dictionary. The later value wins when a key is repeated.
                lock (localFileNodes)
                {
                    if (!localFileNodes.ContainsKey(node.Path.Key))
                        localFileNodes.Add(node.Path.Key, FileNode);
                    else
                        localFileNodes[node.Path.Key] = FileNode;
                }
            }
            // This is a separate if, not an else-if. A Type that is neither File nor Directory
            // passes both checks and nothing is stored.
            if (node.Type == NodeType.Directory)
            {

                IDirectoryNode directoryNode = null;
                if (node is IDirectoryNode)
                    directoryNode = node as IDirectoryNode;
                if (node is JsonNodeInfo)
                    directoryNode = new RemoteDirectoryNode(root, node as JsonNodeInfo);
                lock (localDirectoryNodes)
                {
                    if (!localDirectoryNodes.ContainsKey(node.Path.Key))
                        localDirectoryNodes.Add(node.Path.Key, directoryNode);
                    else
                        localDirectoryNodes[node.Path.Key] = directoryNode;
                }
            }
        }
        /// <summary>
        /// Works step for step like AddLocal but writes into the remote maps, so a local and a
        /// remote node with the same key never overwrite each other.
        /// </summary>
        public void AddRemote(INodeInfo node)
        {
            if (node.Type == NodeType.File)
            {
                IFileNode fileNode = null;  // RemoteFileNode
                if (node is IFileNode)
                    fileNode = node as IFileNode;
                if (node is JsonNodeInfo)
                    fileNode = new RemoteFileNode(root, node as JsonNodeInfo);
                lock (remoteFileNodes)
                {
                    if (!remoteFileNodes.ContainsKey(node.Path.Key))
                        remoteFileNodes.Add(node.Path.Key, fileNode);
                    else
                        remoteFileNodes[node.Path.Key] = fileNode;
                }
            }
            if (node.Type == NodeType.Directory)
            {

                IDirectoryNode directoryNode = null;
                if (node is IDirectoryNode)
                    directoryNode = node as IDirectoryNode;
                if (node is JsonNodeInfo)
                    directoryNode = new RemoteDirectoryNode(root, node as JsonNodeInfo);
                lock (remoteDirectoryNodes)
                {
                    if (!remoteDirectoryNodes.ContainsKey(node.Path.Key))
                        remoteDirectoryNodes.Add(node.Path.Key, directoryNode);
                    else
                        remoteDirectoryNodes[node.Path.Key] = directoryNode;
                }
            }
        }

        /// <summary>
        /// Adds nodes in enumeration order, so a later node with the same path key overwrites an
        /// earlier one.
        /// </summary>
        public void AddLocalRange(IEnumerable<INodeInfo> nodes)
        {
            // An empty sequence adds nothing. Each node takes and releases its map's lock on its
            // own, so another thread can see a range that is only partly added.
            foreach (var node in nodes)
            {
                AddLocal(node);
            }
        }

        /// <summary>
        /// Works like AddLocalRange, but each node goes through AddRemote.
        /// </summary>
        public void AddRemoteRange(IEnumerable<INodeInfo> nodes)
        {
            foreach (var node in nodes)
            {
                AddRemote(node);
            }
        }

        /// <summary>
        /// Returns null when the path is not cached. The lookups take the lock of their dictionary,
        /// as the adds do.
        /// </summary>
        public IFileNode GetLocalFile(IPath path)
        {
            lock (localFileNodes)
            {
                // Example: after AddLocal of a file node whose key is "a/b", GetLocalFile for a
                // path with Key "a/b" returns it. GetLocalDirectory and GetRemoteFile for that
                // path return null.
                if (localFileNodes.ContainsKey(path.Key))
                    return localFileNodes[path.Key];
                return null;
            }
        }

        public IDirectoryNode GetLocalDirectory(IPath path)
        {
            lock (localDirectoryNodes)
            {
                // A key found here can still map to null when the stored node matched neither
                // IDirectoryNode nor JsonNodeInfo. A null result therefore does not prove the path
                // was never added.
                if (localDirectoryNodes.ContainsKey(path.Key))
                    return localDirectoryNodes[path.Key];

                return null;
            }
        }

        public IFileNode GetRemoteFile(IPath path)
        {
            lock (remoteFileNodes)
            {
                if (remoteFileNodes.ContainsKey(path.Key))
                    return remoteFileNodes[path.Key];

                return null;
            }
        }

        public IDirectoryNode GetRemoteDirectory(IPath path)
        {
            lock (remoteDirectoryNodes)
            {
                if (remoteDirectoryNodes.ContainsKey(path.Key))
                    return remoteDirectoryNodes[path.Key];

                return null;
            }
        }
    }
}
