using IO;

namespace SoldeLor
{
    /// <summary>
    /// Root of nodes that live on the sync server; it has no local folder, so its path is empty.
    /// </summary>
    public class RemoteRootNode : IRootNode
    {
        public string Path => "";

        public bool Equals(IRootNode p) => p is RemoteRootNode;

        public override bool Equals(object obj) => obj is IRootNode r && Equals(r);

        public override int GetHashCode() => 0;
    }
}
