/*
 * Applies remote property changes of a file to the local replica without moving data. The remote
 * node comes from the node cache or, on a miss, from the replica; the local node comes only from
 * the replica. Nothing is written when the remote file is gone or already equals the local one.
 * Otherwise parents are created and the local node is updated.
 */
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using IO;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Remote.File
{
    public class PropertiesUpdated : ClientSyncHandler
    {
        public PropertiesUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            var path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);

            IFileNode remoteFile = nodeCache.GetRemoteFile(path);
            if (remoteFile == null)
                RemoteReplica.TryGetFileNode(path, out remoteFile);

            // check if conn our cancel was OOC
            if (remoteFile == null)
            {
                // A remote file removed since the event was raised needs no local change, so the
                // event counts as done.
                syncLog.Info("-----> Updating local file properties: remote file does not exist anymore, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            IFileNode localFile;
            // The result is not checked, so a missing local file leaves localFile null for the
            // comparison below.
            LocalReplica.TryGetFileNode(path, out localFile);

            if (remoteFile.Equals(localFile))
            {
                syncLog.Info("-----> Updating local file properties: local and remote file node are already the same, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            syncLog.Info("-----> Updating local file properties " + CompareEvent.Event.Path);
            LocalReplica.CreateParentsForNode(remoteFile.Path);
            LocalReplica.UpdateNode(remoteFile);
            syncLog.Info("-----> Updated local file properties " + CompareEvent.Event.Path);

            return SyncHandleResult.Success;
        }

        public override string ToString()
        {
            return "Remote File Properties Updated => " + base.ToString();
        }
    }
}
