/*
 * Pushes a local file's metadata to the remote replica without moving any content. Handle reads
 * the local node straight from the replica rather than the cache and treats a missing local file
 * as success. The remote node comes from the cache or, on a miss, from the remote replica. When
 * the two nodes compare equal nothing is sent; otherwise UpdateNode is called with the local node.
 */
using Logging;
using SoldeLor.Client.Replica;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.Event;
using SoldeLor.Replica;
using SoldeLor.Syncing.Local;

namespace SoldeLor.Syncing.Local.File
{
    public class PropertiesUpdated : ClientSyncHandler
    {
        public PropertiesUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal,
                                    IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        { }

        protected override SyncHandleResult Handle()
        {
            var relPath = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);

            if (!LocalReplica.TryGetFileNode(relPath, out var localfile))
            {
                syncLog.Info($"-----> Updating remote file: local file does not exist anymore, nothing to do for {CompareEvent.Event.Path}");
                return SyncHandleResult.Success;
            }

            IO.IFileNode remotenode = nodeCache.GetRemoteFile(relPath);
            if (remotenode == null)
            {
                RemoteReplica.TryGetFileNode(relPath, out remotenode);
            }

            // remotenode can still be null here if neither the cache nor the replica has it; the
            // outcome then rests on how the node's Equals treats null.
            if (localfile.Equals(remotenode))
            {
                syncLog.Info($"-----> Updating remote file properties: local and remote file node are already the same, nothing to do for {CompareEvent.Event.Path}");
                return SyncHandleResult.Success;
            }

            syncLog.Info($"-----> Updating remote file properties {CompareEvent.Event.Path}");
            RemoteReplica.UpdateNode(localfile);

            syncLog.Info($"-----> Updated remote file properties {CompareEvent.Event.Path}");
            return SyncHandleResult.Success;
        }

        public override string ToString()
        {
            return $"Local File Properties Updated => {base.ToString()}";
        }
    }
}
