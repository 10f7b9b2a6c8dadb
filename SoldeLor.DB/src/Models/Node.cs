/*
 * Plain row holding the indexed state of one node. Lookups in INodeRepository find it by PathKey
 * or ParentKey together with WorkspaceName, and Type holds the node kind as text.
 */
using DB.Models;

namespace SoldeLor.DB.Models
{
    /// <summary>
    /// Indexed state of one file or folder of a workspace.
    /// </summary>
    public class Node : Entity
    {
        public string WorkspaceName { get; set; }
        public string Path { get; set; }
        public string PathKey { get; set; }
        public string Parent { get; set; }
        public string ParentKey { get; set; }
        public string Hash { get; set; }
        public long Mtime { get; set; }
        public long Ctime { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
        public long Size { get; set; }
        public string Type { get; set; }
    }
}
