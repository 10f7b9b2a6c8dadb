/*
 * Declares every node query of a workspace store as an abstract member over the generic Node
 * repository. Each concrete store supplies its own implementation, working on the context passed
 * to the constructor. Almost every lookup and delete is scoped by a workspace name.
 */
using System.Collections.Generic;
using DB.Data;
using IO;
using SoldeLor.DB.Models;

namespace SoldeLor.DB.Repository
{
    /// <summary>
    /// Node table of a workspace store; the queries are the store's own (client or server).
    /// </summary>
    public abstract class NodeRepository : global::DB.Repository.Repository<Node>, INodeRepository
    {
        /// <summary>
        /// The context goes to the generic base, which the subclass queries build on.
        /// </summary>
        protected NodeRepository(IBraberiaContext context) : base(context)
        {
        }

        public abstract bool Truncate();
        public abstract Node GetByHashAndSize(string pHash, long pSize, string pWorkspaceName);
        public abstract List<Node> ClearNodes();
        public abstract Node GetFirstByPathKey(string pPathKey, string pWorkspaceName);
        public abstract void DeleteNodeByPathKey(string pPathKey, string pWorkspaceName, NodeType pType);
        public abstract void DeleteTreeByPathKey(string pPathKey, string pWorkspaceName);
        public abstract void DeleteByPathKey(string pPathKey, string pWorkspaceName);
        public abstract IEnumerable<Node> GetByPathKey(string pPathKey, string pWorkspaceName);
        public abstract List<Node> GetChildNodesByParentKey(string pParentKey, string pWorkspaceName);
        /// <summary>
        /// Batch form of the single-parent lookup that takes several parent keys in one call.
        /// </summary>
        public abstract List<Node> GetChildNodesByParentKeys(List<string> pParentKeys, string pWorkspaceName);
        /// <summary>
        /// The Acl list is passed along with the parent key, and each subclass decides how it
        /// filters the result.
        /// </summary>
        public abstract List<Node> GetChildNodesWithPermissionByParentKey(string pParentKey, List<Acl> pAcls, string pWorkspaceName);
        public abstract List<Node> GetChildNodesWithPermissionByParentKeys(List<string> pParentKeys, List<Acl> pAcls, string pWorkspaceName);
        public abstract void DeleteByParentKey(string pParentKey, string pWorkspace);
    }
}
