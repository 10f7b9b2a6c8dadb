/*
 * Process-wide registry that maps a sync id to its NodeCache. The singleton is created lazily with
 * double-checked locking on a static object, and the dictionary is guarded by a lock on itself.
 * Create is idempotent for each id. Get expects the id to have been created first, and
 * RemoveFromCache drops the cache for an id.
 */
using IO;
using IO.Path;
using System;
using System.Collections.Generic;
using static SoldeLor.Syncing.NodeCache;

namespace SoldeLor.Syncing
{
    public class NodeCacheManager
    {
        private static readonly object _syncRoot = new object();
        private static NodeCacheManager _Instance = null;

        public static NodeCacheManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new NodeCacheManager();
                        }
                    }
                }
                return _Instance;
            }
        }


        private readonly Dictionary<Guid, NodeCache> _nodeCaches = new Dictionary<Guid, NodeCache>();

        private NodeCacheManager()
        {
        }

        /// <summary>
        /// A second Create with the same id returns the existing cache and ignores the new root.
        /// </summary>
        public NodeCache Create(IRootNode root, Guid pId)
        {
            lock (_nodeCaches)
            {
                if (!_nodeCaches.ContainsKey(pId))
                {
                    _nodeCaches.Add(pId, new NodeCache(root));
                }
                return _nodeCaches[pId];
            }
        }
        public NodeCache Get(Guid pId)
        {
            lock (_nodeCaches)
            {
                // Throws KeyNotFoundException when no cache was created for pId or when it has
                // been removed.
                return _nodeCaches[pId];
            }
        }
        /// <summary>
        /// Adds the node to the cache found for pId before returning that cache. The add runs
        /// outside the manager's lock, under the cache's own dictionary locks.
        /// </summary>
        public NodeCache Get(Guid pId, IPath pPath, INodeInfo pNode, NodeLocation location)
        {
            var nodeCache = Get(pId);
            switch (location)
            {
                case NodeLocation.Local:
                    nodeCache.AddLocal(pPath, pNode);
                    break;
                case NodeLocation.Remote:
                    nodeCache.AddRemote(pPath, pNode);
                    break;
            }
            
            return nodeCache;
        }

        public void RemoveFromCache(Guid pId)
        {

            lock (_nodeCaches)
            {
                // Removing an unknown id does nothing.
                _nodeCaches.Remove(pId);
            }
        }
    }
}
