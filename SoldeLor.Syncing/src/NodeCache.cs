/*
 * Caches file and directory nodes for one sync, keyed by the path's Key string, in four
 * dictionaries split by side (local or remote) and by node kind. An add turns a JSON node
 * description into a remote node object bound to the cache's root, stores any other node as it is,
 * and overwrites any earlier entry for the same key. Each dictionary is guarded by a lock on
 * itself, so adds and lookups on one dictionary can come from several threads. A lookup returns
 * null for an uncached path instead of throwing.
 */
using IO;
using IO.Path;
using System.Collections.Generic;

namespace SoldeLor.Syncing
{
    public class NodeCache
    {
        /// <summary>
        /// Root handed to every RemoteFileNode and RemoteDirectoryNode built from JSON, on both the
        /// local and the remote side.
        /// </summary>
        private readonly IRootNode root;

        public NodeCache(IRootNode root)
        {
            this.root = root;
        }

        private readonly Dictionary<string, IFileNode> _LocalFileNodes = new Dictionary<string, IFileNode>();
        private readonly Dictionary<string, IDirectoryNode> _LocalDirectoryNodes = new Dictionary<string, IDirectoryNode>();
        private readonly Dictionary<string, IFileNode> _RemoteFileNodes = new Dictionary<string, IFileNode>();
        private readonly Dictionary<string, IDirectoryNode> _RemoteDirectoryNodes = new Dictionary<string, IDirectoryNode>();

        /// <summary>
        /// Sums all four dictionaries. For example, 2 local files, 1 local directory and 3 remote
        /// files give 6.
        /// </summary>
        public int Count => _LocalFileNodes.Count + _LocalDirectoryNodes.Count + _RemoteFileNodes.Count + _RemoteDirectoryNodes.Count;

        /// <summary>
        /// A location other than Local or Remote adds nothing.
        /// </summary>
        public void Add(IPath pPath, INodeInfo pNode, NodeLocation location)
        {
            switch (location)
            {
                case NodeLocation.Local:
                    AddLocal(pPath, pNode);
                    break;
                case NodeLocation.Remote:
                    AddRemote(pPath, pNode);
                    break;
            }
        }
        public void AddLocal(IPath pPath, INodeInfo pNode)
        {
            // Only File and Directory nodes are stored, and a node of any other type adds nothing.
            if (pNode.Type == NodeType.File)
            {
                // node stays null when pNode is neither an IFileNode nor a JsonNodeInfo. That null
                // is still stored under the key, so a later GetLocalFile returns null, the same as
                // for an uncached path.
                IFileNode node = null;  // RemoteFileNode
                if (pNode is IFileNode)
                    node = pNode as IFileNode;
                // The JsonNodeInfo check runs second, so if pNode is both an IFileNode and a
                // JsonNodeInfo, the new RemoteFileNode wins.
                if (pNode is JsonNodeInfo)
                    node = new RemoteFileNode(root, pNode as JsonNodeInfo);
                // An existing key is overwritten, so the latest add for a path wins. Two paths
                // with the same Key share one slot.
                lock (_LocalFileNodes)
                {
                    if (_LocalFileNodes.ContainsKey(pPath.Key))
                        _LocalFileNodes[pPath.Key] = node;
                    else
                        _LocalFileNodes.Add(pPath.Key, node);
                }
            }
            if (pNode.Type == NodeType.Directory)
            {

                IDirectoryNode node = null;
                if (pNode is IDirectoryNode)
                    node = pNode as IDirectoryNode;
                if (pNode is JsonNodeInfo)
                    node = new RemoteDirectoryNode(root, pNode as JsonNodeInfo);
                lock (_LocalDirectoryNodes)
                {
                    if (_LocalDirectoryNodes.ContainsKey(pPath.Key))
                        _LocalDirectoryNodes[pPath.Key] = node;
                    else
                        _LocalDirectoryNodes.Add(pPath.Key, node);
                }
                
            }
        }
        /// <summary>
        /// Applies the same conversion and overwrite rules as AddLocal to the remote dictionaries.
        /// Local and remote entries for one path are kept apart.
        /// </summary>
        public void AddRemote(IPath pPath, INodeInfo pNode)
        {
            if (pNode.Type == NodeType.File)
            {
                IFileNode node = null;  // RemoteFileNode
                if (pNode is IFileNode)
                    node = pNode as IFileNode;
                if (pNode is JsonNodeInfo)
                    node = new RemoteFileNode(root, pNode as JsonNodeInfo);
                lock (_RemoteFileNodes)
                {
                    if (_RemoteFileNodes.ContainsKey(pPath.Key))
                        _RemoteFileNodes[pPath.Key] = node;
                    else
                        _RemoteFileNodes.Add(pPath.Key, node);
                }
            }
            if (pNode.Type == NodeType.Directory)
            {

                IDirectoryNode node = null;
                if (pNode is IDirectoryNode)
                    node = pNode as IDirectoryNode;
                if (pNode is JsonNodeInfo)
                    node = new RemoteDirectoryNode(root, pNode as JsonNodeInfo);
                lock (_RemoteDirectoryNodes)
                {
                    if (_RemoteDirectoryNodes.ContainsKey(pPath.Key))
                        _RemoteDirectoryNodes[pPath.Key] = node;
                    else
                        _RemoteDirectoryNodes.Add(pPath.Key, node);
                }
            }
        }

        /// <summary>
        /// Returns null when the path is not cached. The lookups take the lock of their dictionary,
        /// as the adds do.
        /// </summary>
        public IFileNode GetLocalFile(IPath path)
        {
            lock (_LocalFileNodes)
            {
                if (_LocalFileNodes.ContainsKey(path.Key))
                    return _LocalFileNodes[path.Key];
                return null;
            }
        }
        public IDirectoryNode GetLocalDirectory(IPath path)
        {
            lock (_LocalDirectoryNodes)
            {
                if (_LocalDirectoryNodes.ContainsKey(path.Key))
                    return _LocalDirectoryNodes[path.Key];

                return null;
            }
        }
        public IFileNode GetRemoteFile(IPath path)
        {
            lock (_RemoteFileNodes)
            {
                if (_RemoteFileNodes.ContainsKey(path.Key))
                    return _RemoteFileNodes[path.Key];

                return null;
            }
        }
        public IDirectoryNode GetRemoteDirectory(IPath path)
        {
            lock (_RemoteDirectoryNodes)
            {
                if (_RemoteDirectoryNodes.ContainsKey(path.Key))
                    return _RemoteDirectoryNodes[path.Key];

                return null;
            }
        }

        /// <summary>
        /// Chooses which pair of dictionaries Add writes to.
        /// </summary>
        public enum NodeLocation
        {
            Local,
            Remote
        }

    }
}
