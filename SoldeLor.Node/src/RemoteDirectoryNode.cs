using IO;
using IO.Path;

namespace SoldeLor
{
    /// <summary>
    /// Folder node rebuilt from a server message, like <see cref="RemoteFileNode"/>.
    /// </summary>
    public class RemoteDirectoryNode : DirectoryNode
    {
        public RemoteDirectoryNode(IRootNode pRoot, JsonNodeInfo pInfo)
        {
            Root = pRoot;
            Path = GlobalPathFactory.GetRootless().CreateFromRelativePath(pRoot.Path, pInfo.RelativePath ?? "");
            Hidden = pInfo.Hidden;
            ReadOnly = pInfo.ReadOnly;
        }
    }
}
