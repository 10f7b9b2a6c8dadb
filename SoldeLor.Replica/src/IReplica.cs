using System;
using System.Collections.Generic;
using System.Threading;
using IO;
using IO.Path;
using MelneVel.DornevioFile;
using Messaging.Enum;

namespace SoldeLor.Replica
{
    /// <summary>
    /// What a sync reads and changes on either side: the local workspace folder or the server.
    /// </summary>
    public interface IReplica : IDisposable
    {
        string WorkspaceName { get; }

        CancellationToken SyncCancellationToken { get; set; }

        IPathFactory PathFactory { get; }

        bool TryGetFileNode(IPath pPath, out IFileNode pNode);

        bool TryGetDirectoryNode(IPath pPath, out IDirectoryNode pNode);

        /// <summary>
        /// Reads the nodes of the given paths; a path that cannot be read is returned in errors
        /// with its code instead.
        /// </summary>
        void GetNodes(List<IPath> pPaths, out List<INodeInfo> pNodes, out Dictionary<IPath, ResponseCode> pErrors);

        IFileNode CalculateFileHash(IPath pPath);

        NmdFileSignature GetFileSignature(IPath pPath);

        void UpdateNode(INodeInfo pNode);

        void ReindexPath(IPath pPath);
    }
}
