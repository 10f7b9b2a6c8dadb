/*
 * Mirrors a local file deletion on the remote replica. The event path is turned into a replica
 * path with the local path factory and deleted remotely as a file node. Handle makes no existence
 * check first, and any exception from Delete propagates to the caller.
 */
using Logging;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Local.File
{
    public class Deleted : ClientSyncHandler
    {
        public Deleted(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal,
                        IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        { }

        protected override SyncHandleResult Handle()
        {
            var relPath = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
            RemoteReplica.Delete(relPath, IO.NodeType.File);

            syncLog.Info($"-----> Deleted remote file {relPath.Relative}");

            return SyncHandleResult.Success;
        }

        public override string ToString()
        {
            return $"Local File Delete => {base.ToString()}";
        }
    }
}
