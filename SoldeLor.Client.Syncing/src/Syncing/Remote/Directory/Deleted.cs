/*
 * Deletes the local directory at the compare event's path after the server reports it deleted. The
 * directory is looked up in the shared node cache, then in the local replica. If neither finds it,
 * the handler logs and returns Success without changing anything.
 */
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using IO;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Remote.Directory
{
    /// <summary>
    /// Removes a local directory that was deleted on the server.
    /// </summary>
    public class Deleted : ClientSyncHandler
    {
        public Deleted(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            var path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);

            IDirectoryNode localDir = nodeCache.GetLocalDirectory(path);
            if (localDir == null)
                LocalReplica.TryGetDirectoryNode(path, out localDir);

            // check if conn our cancel was OOC
            if (localDir == null)
            {
                syncLog.Info("-----> Delete local directory: directory does not exist locally, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            // Runs only when a local directory node was found. Both branches return Success, so
            // the caller cannot tell a deletion from a skip by the result.
            LocalReplica.Delete(path, NodeType.Directory);
            syncLog.Info("-----> Deleted local directory " + CompareEvent.Event.Path);

            return SyncHandleResult.Success;
        }

        public override string ToString()
        {
            return "Remote Directory Deleted => " + base.ToString();
        }
    }
}
