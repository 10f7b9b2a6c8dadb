using IO;
using IO.Path;
using MelneVel.DornevioFile;

namespace SoldeLor.Replica
{
    /// <summary>
    /// The workspace on the sync server. File data is taken from the local replica.
    /// </summary>
    public interface IRemoteReplica : IReplica
    {
        void Delete(IPath pPath, NodeType pNodeType);

        void AddDirectory(IDirectoryNode pNode);

        void AddFile(IFileNode pNode, ILocalReplica pLocal);

        void UpdateFile(IFileNode pNode, ILocalReplica pLocal);

        /// <summary>
        /// Sends the delta kept in NmdFileDeltaCache under the node's relative path.
        /// </summary>
        void UpdateFileRsync(IFileNode pNode, ILocalReplica pLocal);

        void UpdateFileRsync(IFileNode pNode, ILocalReplica pLocal, NmdFileDelta pDelta);

        /// <summary>
        /// Delta of the server file against the signature kept in NmdFileSignatureCache under the
        /// relative path.
        /// </summary>
        NmdFileDelta GetFileDelta(string pRelativePath);

        NmdFileDelta GetFileDelta(IPath pPath, NmdFileSignature pSignature);

        /// <summary>
        /// Bytes [start, stop) of a server file, read while the local replica downloads it.
        /// </summary>
        byte[] GetFileData(string pRelativePath, long pStartByte, long pStopByte);
    }
}
