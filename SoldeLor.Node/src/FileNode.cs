using IO;
using IO.Path;

namespace SoldeLor
{
    /// <summary>
    /// A file: path, size, content hash and times (Unix seconds). Two file nodes are equal when
    /// they have the same path key and size and, where both hashes are known, the same hash;
    /// otherwise the same last write time.
    /// </summary>
    public class FileNode : IFileNode
    {
        public FileNode() { Type = NodeType.File; }

        public FileNode(IRootNode pRoot, IPath pPath) : this()
        {
            Root = pRoot;
            Path = pPath;
        }

        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
        public IPath Path { get; set; }
        public IRootNode Root { get; set; }
        public NodeType Type { get; set; }
        public int CreationTimeUtc { get; set; }
        public int LastWriteTimeUtc { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }

        public bool Equals(IFileNode p)
        {
            if (p == null || p.Path?.Key != Path?.Key || p.Size != Size)
                return false;
            if (!string.IsNullOrEmpty(Hash) && !string.IsNullOrEmpty(p.Hash))
                return Hash == p.Hash;
            return LastWriteTimeUtc == p.LastWriteTimeUtc;
        }

        public bool Equals(INodeInfo p)
        {
            return p is IFileNode f && Equals(f);
        }

        public override bool Equals(object obj) => obj is INodeInfo n && Equals(n);

        public override int GetHashCode() => (Path?.Key ?? "").GetHashCode();

        public override string ToString() => "File [" + Path?.Relative + "] size " + Size;
    }
}
