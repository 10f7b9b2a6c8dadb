using System.Collections.Generic;
using IO;
using IO.Path;
using SoldeLor.DB.Indexing;

namespace SoldeLor.Index
{
    /// <summary>
    /// State of the indexing of one replica.
    /// </summary>
    public interface IIndexInfo
    {
        IndexStatus Status { get; set; }

        System.DateTime LastFullIndex { get; set; }
    }

    /// <summary>
    /// Paths whose indexing is still due, for example because the watcher lost events.
    /// </summary>
    public interface IPathsToIndex
    {
        void Add(IPath pPath);

        List<string> GetAll();

        void Clear();
    }
}

namespace SoldeLor.FileSystem
{
    /// <summary>
    /// Root folder of a local replica.
    /// </summary>
    public interface ILocalRootNode : IRootNode
    {
    }

    /// <summary>
    /// Reads and changes files and folders under a replica's root.
    /// </summary>
    public interface IFileSystemActionsNew
    {
        INodeInfo GetNode(IPath pPath);

        List<INodeInfo> GetChildren(IPath pPath);

        string ComputeHash(IPath pPath);

        void CreateDirectory(IPath pPath);

        void Delete(IPath pPath);

        /// <summary>
        /// Moves a finished temporary file over the node's path and gives it the node's
        /// attributes and times.
        /// </summary>
        void PlaceFile(string pTempFile, IFileNode pNode);

        void ApplyProperties(INodeInfo pNode);

        byte[] Read(IPath pPath, long pStartByte, long pStopByte);
    }
}
