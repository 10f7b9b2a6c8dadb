/*
 * Represents a folder by its root, path and attribute flags. Equality narrows step by step: any
 * object must be an INodeInfo, then an IDirectoryNode, and the two are then compared by relative
 * path only.
 */
using IO;
using IO.Path;

namespace SoldeLor
{
    /// <summary>
    /// A folder. Two folder nodes are equal when their relative paths are the same, case included.
    /// </summary>
    public class DirectoryNode : IDirectoryNode
    {
        public DirectoryNode() { Type = NodeType.Directory; }

        public DirectoryNode(IRootNode pRoot, IPath pPath) : this()
        {
            Root = pRoot;
            Path = pPath;
        }

        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
        public IPath Path { get; set; }
        public IRootNode Root { get; set; }
        public NodeType Type { get; set; }

        public bool Equals(IDirectoryNode p)
        {
            // Root, Hidden and ReadOnly are ignored here; two nodes whose Path is null compare
            // equal, since both sides are null.
            return p != null && p.Path?.Relative == Path?.Relative;
        }

        public bool Equals(INodeInfo p)
        {
            return p is IDirectoryNode d && Equals(d);
        }

        public override bool Equals(object obj) => obj is INodeInfo n && Equals(n);

        public override int GetHashCode() => (Path?.Key ?? "").GetHashCode();

        public override string ToString() => "Directory [" + Path?.Relative + "]";
    }
}
