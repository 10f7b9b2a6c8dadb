using IO;
using IO.Path;

namespace SoldeLor
{
    /// <summary>
    /// File node rebuilt from a server message; its path is the relative path under the given
    /// root, made by the global rootless path factory.
    /// </summary>
    public class RemoteFileNode : FileNode
    {
        public RemoteFileNode(IRootNode pRoot, JsonNodeInfo pInfo)
        {
            Root = pRoot;
            Path = GlobalPathFactory.GetRootless().CreateFromRelativePath(pRoot.Path, pInfo.RelativePath ?? "");
            Hidden = pInfo.Hidden;
            ReadOnly = pInfo.ReadOnly;
            Hash = pInfo.Hash;
            Size = pInfo.Size;
            CreationTimeUtc = pInfo.CreationTimeUtc;
            LastWriteTimeUtc = pInfo.LastWriteTimeUtc;
        }
    }
}
