using AccessControl.Path;
using IO;
using IO.Path;
using MelneVel.DornevioFile;
using SoldeLor.Event;

namespace SoldeLor.Replica
{
    /// <summary>
    /// The workspace folder on this machine. Data of files is taken from the other replica.
    /// </summary>
    public interface ILocalReplica : IReplica
    {
        IDirectoryNode Root { get; }

        IPathPermissions Permissions { get; }

        IReplicaChanges ReplicaChanges { get; }

        void Delete(IPath pPath);

        void Delete(IPath pPath, NodeType pNodeType);

        void CreateParentsForNode(IPath pPath);

        void CreateParentsForNode(IPath pPath, bool pRegisterEvents);

        void AddDirectory(IDirectoryNode pNode);

        void AddFile(IFileNode pNode, IRemoteReplica pRemote);

        void UpdateFile(IFileNode pNode, IRemoteReplica pRemote);

        void UpdateFileRsync(IFileNode pNode, IRemoteReplica pRemote, NmdFileDelta pDelta);

        NmdFileDelta GetFileDelta(IPath pPath, NmdFileSignature pSignature);

        /// <summary>
        /// Bytes [start, stop) of a file, as the server asks for them while it receives the file.
        /// </summary>
        byte[] ReadFileData(string pRelativePath, long pStartByte, long pStopByte);
    }
}
