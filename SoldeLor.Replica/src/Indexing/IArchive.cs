using System.Collections.Generic;
using IO;
using IO.Path;

namespace SoldeLor.Archive
{
    /// <summary>
    /// The nodes of the workspace as they were at the last sync or index.
    /// </summary>
    public interface IArchive
    {
        bool TryGetNode(IPath pPath, out INodeInfo pNode);

        IEnumerable<INodeInfo> GetAll();

        IEnumerable<INodeInfo> GetDirectoryChildren(IPath pPath);

        void AddOrUpdate(INodeInfo pNode);

        void RemoveFile(IPath pPath);

        void RemoveDirectory(IPath pPath);
    }
}
