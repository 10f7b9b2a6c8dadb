/*
 * Overrides the shared node repository for a single local SQLite store, so every workspace name
 * argument goes unused. Reads go through the base `Find` and `GetAll`, while deletes are raw SQL
 * against the Nodes table run through the context. The permission-filtered child lookups return
 * the same rows as the unfiltered ones.
 */
using System.Collections.Generic;
using System.Linq;
using DB.Data;
using IO;
using Microsoft.Data.Sqlite;
using SoldeLor.DB.Models;

namespace SoldeLor.Client.DB
{
    public class NodeRepository : SoldeLor.DB.Repository.NodeRepository
    {

        public NodeRepository(IBraberiaContext context)
            : base(context)
        {
        }


        /// <summary>
        /// Returns true unconditionally once the DELETE statement has run.
        /// </summary>
        public override bool Truncate()
        {
            Context.ExecuteSqlCommand("DELETE FROM Nodes");
            return true;
        }

      
        /// <summary>
        /// Matches on hash and size only and returns the first hit or the default. With duplicate
        /// content, which node comes back depends on the order `Find` yields.
        /// </summary>
        public override Node GetByHashAndSize(string pHash, long pSize, string pWorkspaceName)
        {
            return (from node in Find(node => node.Hash == pHash && node.Size == pSize)
                    select node).FirstOrDefault();
        }


        /// <summary>
        /// The nodes are read into a list before the DELETE, so the caller gets what the table held
        /// just before it was emptied.
        /// </summary>
        public override List<Node> ClearNodes()
        {
            var all = GetAll().ToList();
            Context.ExecuteSqlCommand("DELETE FROM Nodes");
            return all;
        }

        public override Node GetFirstByPathKey(string pPathKey, string pWorkspaceName)
        {
            return Find(node => node.PathKey == pPathKey).FirstOrDefault();
        }

        /// <summary>
        /// A file is removed by exact key. Any other type is treated as a directory and loses its
        /// descendants too.
        /// </summary>
        public override void DeleteNodeByPathKey(string pPathKey, string pWorkspaceName, NodeType pType)
        {   
            
            if (pType == NodeType.File) DeleteByPathKey(pPathKey, pWorkspaceName); 
            else DeleteTreeByPathKey(pPathKey, pWorkspaceName); 

        }

        /// <summary>
        /// Descendant matching assumes stored keys use `System.IO.Path.DirectorySeparatorChar`,
        /// which is a backslash on Windows and a slash elsewhere. Keys built with the other
        /// separator leave their descendants in place.
        /// </summary>
        public override void DeleteTreeByPathKey(string pPathKey, string pWorkspaceName)
        {
            // The separator is appended so a sibling sharing the prefix survives. For "a/b" the
            // pattern is "a/b/%", which matches "a/b/c" but not "a/bc". "%" and "_" in the key are
            // escaped with "!", so "a_b" does not also match "axb/c".
            Context.ExecuteSqlCommand("DELETE FROM Nodes WHERE PathKey like @pathkey ESCAPE '!';",
                new SqliteParameter("@pathkey", pPathKey.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_") + System.IO.Path.DirectorySeparatorChar + "%"));
            // The LIKE pattern only reaches descendants, so the directory's own row is deleted
            // separately by exact key.
            DeleteByPathKey(pPathKey, pWorkspaceName);
        }


        public override void DeleteByPathKey(string pPathKey, string pWorkspaceName)
        {
            Context.ExecuteSqlCommand("DELETE FROM Nodes WHERE PathKey = @PathKey",
                new SqliteParameter("@PathKey", pPathKey));
        }
        

        public override IEnumerable<Node> GetByPathKey(string pPathKey, string pWorkspaceName)
        {
            return Find(node => node.PathKey == pPathKey);
        }

        public override List<Node> GetChildNodesByParentKey(string pParentKey, string pWorkspaceName)
        {
            return Find(node => node.ParentKey == pParentKey).ToList();
        }

        /// <summary>
        /// Runs one `Find` per parent key and appends the results in key order. An empty key list
        /// yields an empty result, and a repeated key adds its children twice.
        /// </summary>
        public override List<Node> GetChildNodesByParentKeys(List<string> pParentKeys, string pWorkspaceName)
        {
            var nodes = new List<Node>();
            foreach (var parentKey in pParentKeys)
            {
                nodes.AddRange(Find(node => node.ParentKey == parentKey));
            }

            return nodes;
        }
        

        /// <summary>
        /// The ACL list is not consulted. The result equals `GetChildNodesByParentKey` for the same
        /// key.
        /// </summary>
        public override List<Node> GetChildNodesWithPermissionByParentKey(string pParentKey, List<Acl> pAcls, string pWorkspaceName)
        {
            return Find(node => node.ParentKey == pParentKey).ToList();
        }

        /// <summary>
        /// Same as `GetChildNodesByParentKeys`: the ACL list is not consulted, and repeated keys
        /// repeat their children.
        /// </summary>
        public override List<Node> GetChildNodesWithPermissionByParentKeys(List<string> pParentKeys, List<Acl> pAcls, string pWorkspaceName)
        {
            var nodes = new List<Node>();
            foreach (var parentKey in pParentKeys)
            {
                nodes.AddRange(Find(node => node.ParentKey == parentKey));
            }

            return nodes;
        }


        /// <summary>
        /// Removes only direct children by exact `ParentKey`. Grandchildren keep their rows.
        /// </summary>
        public override void DeleteByParentKey(string pParentKey, string pWorkspace)
        {
            Context.ExecuteSqlCommand("DELETE FROM Nodes WHERE ParentKey = @ParentKey",
                new SqliteParameter("@ParentKey", pParentKey));
        }
    }
}
