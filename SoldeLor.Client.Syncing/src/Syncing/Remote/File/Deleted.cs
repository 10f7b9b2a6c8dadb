/*
 * Handles a file deletion reported by the server on the client side. It turns the event's relative
 * path into a local path and checks whether the local replica has a file node there. If it does,
 * the file is deleted. Both outcomes return Success, and any exception thrown along the way
 * propagates out of Handle.
 */
using SoldeLor.Client.Replica;
using SoldeLor.DB;
using SoldeLor.Event;
using IO;
using IO.Path;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Remote.File
{
    /// <summary>
    /// Removes a local file the server no longer has.
    /// </summary>
    public class Deleted : ClientSyncHandler
    {
        public Deleted(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            // The path factory of the local replica is used, so the event's relative path
            // addresses the local copy of the file.
            IPath path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
            IFileNode fileNode;
            // Already absent locally counts as success, so reprocessing the same delete is
            // harmless.
            if (!LocalReplica.TryGetFileNode(path, out fileNode))
            {
                syncLog.Info("-----> Delete local file: file does not exist locally, nothing to do for  " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }
            LocalReplica.Delete(path, NodeType.File);
            syncLog.Info("-----> Deleted local file " + CompareEvent.Event.Path);
            return SyncHandleResult.Success;
        }

        public override string ToString()
        {
            return "Remote File Deleted => " + base.ToString();
        }
    }
}
