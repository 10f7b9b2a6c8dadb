/*
 * Propagates the deletion of a local directory to the remote replica. The event's relative path is
 * turned into a path through the local path factory, and the remote directory at that path is
 * deleted.
 */
using IO;
using IO.Path;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.DB.Models;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using Event = SoldeLor.DB.Models.Event;
using SoldeLor.DB;
using System.IO;
using Logging;

namespace SoldeLor.Syncing.Local.Directory
{
    public class Deleted : ClientSyncHandler
    {
        public Deleted(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger) : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            IPath path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
            // No existence check is made first; any failure from Delete leaves Handle as an
            // exception instead of a result.
            RemoteReplica.Delete(path, NodeType.Directory);
            syncLog.Info("-----> Deleted remote directory " + CompareEvent.Event.Path);
            return SyncHandleResult.Success;
        }

        public override string ToString()
        {
            return "Local Directory Deleted => " + base.ToString();
        }
    }
}
