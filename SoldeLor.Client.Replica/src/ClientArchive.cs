/*
 * Keeps the workspace's nodes in a dictionary keyed by path key, filled once from the database
 * when the archive is constructed, and writes every change through to the database. Reads only
 * touch the dictionary, under a lock on it, and return copied lists, so callers can enumerate them
 * without holding the lock. Each write changes the dictionary first and then runs a unit of work
 * through Persist. A failed save is logged and swallowed, so memory and database can differ until
 * the next load. Fill converts a node to a row, and ToNode converts a row back to a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB.Data.Connection;
using IO;
using IO.Path;
using Logging;
using SoldeLor.Archive;
using SoldeLor.Client.DB;
using SoldeLor.FileSystem;

namespace SoldeLor.ClientReplica
{
    using DbNode = SoldeLor.DB.Models.Node;

    /// <summary>
    /// The nodes of the workspace folder as last indexed or synced, kept in the workspace
    /// database (Node table) and in memory by path key.
    /// </summary>
    public class ClientArchive : IArchive
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(ClientArchive));

        private readonly IRootNode root;
        private readonly string workspaceName;
        private readonly ISqlLiteInfo info;
        /// <summary>
        /// Keyed by IPath.Key. It is shared by parallel callers, so every access goes through lock
        /// (nodes).
        /// </summary>
        private readonly Dictionary<string, INodeInfo> nodes = new Dictionary<string, INodeInfo>();

        public ClientArchive(IRootNode pRoot, string pWorkspaceName, ISqlLiteInfo pInfo)
        {
            root = pRoot;
            workspaceName = pWorkspaceName;
            info = pInfo;
            // The archive is filled before the constructor returns. Load has no try/catch, so a
            // database error here escapes the constructor.
            Load();
        }

        private void Load()
        {
            using (var uow = new ClientUnitOfWork(info))
            {
                // Rows from other workspaces are skipped. If two rows share a path key, the later
                // one overwrites the earlier one in the dictionary.
                foreach (var n in uow.Nodes.Find(n => n.WorkspaceName == workspaceName))
                    nodes[n.PathKey] = ToNode(n);
            }
        }

        public bool TryGetNode(IPath pPath, out INodeInfo pNode)
        {
            lock (nodes)
                return nodes.TryGetValue(pPath.Key, out pNode);
        }

        public IEnumerable<INodeInfo> GetAll()
        {
            lock (nodes)
                return nodes.Values.ToList();
        }

        public IEnumerable<INodeInfo> GetDirectoryChildren(IPath pPath)
        {
            // Scans every node and keeps those whose parent key equals the folder's key, so only
            // direct children are returned. An entry whose own key equals the folder's key is
            // excluded.
            lock (nodes)
                return nodes.Values.Where(n => n.Path.Parent != null && n.Path.Parent.Key == pPath.Key && n.Path.Key != pPath.Key).ToList();
        }

        public void AddOrUpdate(INodeInfo pNode)
        {
            // Memory is updated before the database, so if Persist fails the new value is still
            // served from memory.
            lock (nodes)
                nodes[pNode.Path.Key] = pNode;
            Persist(uow =>
            {
                // Looks up the row by path key to choose between insert and update, so repeated
                // calls for one path keep a single row.
                var existing = uow.Nodes.GetFirstByPathKey(pNode.Path.Key, workspaceName);
                if (existing == null)
                    uow.Nodes.Add(Fill(new DbNode(), pNode));
                else
                    uow.Nodes.Update(Fill(existing, pNode));
            });
        }

        public void RemoveFile(IPath pPath)
        {
            lock (nodes)
                nodes.Remove(pPath.Key);
            Persist(uow => uow.Nodes.DeleteByPathKey(pPath.Key, workspaceName));
        }

        /// <summary>
        /// Removes the folder and everything below it.
        /// </summary>
        public void RemoveDirectory(IPath pPath)
        {
            // The separator keeps a sibling that shares the prefix: for "a/b" the prefix is
            // "a/b/", so "a/bc" stays in memory.
            var prefix = pPath.Key + System.IO.Path.DirectorySeparatorChar;
            lock (nodes)
                foreach (var key in nodes.Keys.Where(k => k == pPath.Key || k.StartsWith(prefix)).ToList())
                    nodes.Remove(key);
            Persist(uow => uow.Nodes.DeleteTreeByPathKey(pPath.Key, workspaceName));
        }

        private void Persist(Action<ClientUnitOfWork> action)
        {
            try
            {
                // One write at a time: handlers run in parallel.
                lock (info)
                using (var uow = new ClientUnitOfWork(info))
                {
                    // If the action throws, Complete is skipped and nothing from this call is
                    // committed; the catch below logs the error.
                    action(uow);
                    uow.Complete();
                }
            }
            catch (Exception e)
            {
                log.Error("Archive of " + workspaceName + " could not be saved", e);
            }
        }

        private DbNode Fill(DbNode n, INodeInfo node)
        {
            n.WorkspaceName = workspaceName;
            n.Path = node.Path.Relative;
            n.PathKey = node.Path.Key;
            // A path without a parent is stored with an empty Parent and ParentKey.
            n.Parent = node.Path.Parent?.Relative ?? "";
            n.ParentKey = node.Path.Parent?.Key ?? "";
            n.Hidden = node.Hidden;
            n.ReadOnly = node.ReadOnly;
            n.Type = node.Type.ToString();
            // Only file nodes carry a hash, size and times. When an existing row is refilled from
            // a directory node, these columns keep their old values.
            if (node is IFileNode f)
            {
                n.Hash = f.Hash;
                n.Size = f.Size;
                n.Mtime = f.LastWriteTimeUtc;
                n.Ctime = f.CreationTimeUtc;
            }
            return n;
        }

        private INodeInfo ToNode(DbNode n)
        {
            var path = GlobalPathFactory.GetRootless().CreateFromRelativePath(root.Path, n.Path);
            // Fill stores the type as the enum's string form, so a row matches Directory only
            // through that same text; any other value is read as a file.
            if (n.Type == NodeType.Directory.ToString())
                return new DirectoryNode(root, path) { Hidden = n.Hidden, ReadOnly = n.ReadOnly };
            return new FileNode(root, path)
            {
                Hidden = n.Hidden,
                ReadOnly = n.ReadOnly,
                Hash = n.Hash,
                Size = n.Size,
                LastWriteTimeUtc = (int)n.Mtime,
                CreationTimeUtc = (int)n.Ctime
            };
        }
    }
}
