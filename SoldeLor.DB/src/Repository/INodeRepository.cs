/*
 * Contract for the node table of a workspace store. Lookups and deletes by path key, parent key or
 * hash also take the workspace name. Child listings work per parent key or batched over several
 * keys, with variants that also take Acl rows.
 */
using System.Collections.Generic;
using DB.Repository;
using IO;
using SoldeLor.DB.Models;

namespace SoldeLor.DB.Repository
{
    public interface INodeRepository : IRepository<Node>
    {
        bool Truncate();
        Node GetByHashAndSize(string pHash, long pSize, string pWorkspaceName);
        List<Node> ClearNodes();
        Node GetFirstByPathKey(string pPathKey, string pWorkspaceName);
        /// <summary>
        /// Unlike DeleteByPathKey and DeleteTreeByPathKey, this delete also takes the node type.
        /// </summary>
        void DeleteNodeByPathKey(string pPathKey, string pWorkspaceName, NodeType pType);
        void DeleteTreeByPathKey(string pPathKey, string pWorkspaceName);
        void DeleteByPathKey(string pPathKey, string pWorkspaceName);
        IEnumerable<Node> GetByPathKey(string pPathKey, string pWorkspaceName);
        List<Node> GetChildNodesByParentKey(string pParentKey, string pWorkspaceName);
        List<Node> GetChildNodesByParentKeys(List<string> pParentKeys, string pWorkspaceName);
        List<Node> GetChildNodesWithPermissionByParentKey(string pParentKey, List<Acl> pAcls, string pWorkspaceName);
        List<Node> GetChildNodesWithPermissionByParentKeys(List<string> pParentKeys, List<Acl> pAcls, string pWorkspaceName);
        void DeleteByParentKey(string pParentKey, string pWorkspace);
    }
}
