/*
 * Creates a local directory for one that appeared on the remote replica. Handle looks up the
 * remote node, first in the shared node cache and then on the replica. It returns success with no
 * change when the remote node is gone or the local node already equals it. A differing local
 * directory becomes a conflict unless the event is forced, in which case the remote node is
 * written over it. CreateLocalEventInLocalDB records that conflict as a local event.
 */
using SoldeLor.Client.Replica;
using SoldeLor.DB;
using SoldeLor.Event;
using IO;
using SoldeLor.Replica;
using SoldeLor.Utils;

namespace SoldeLor.Syncing.Remote.Directory
{
    public class New : ClientSyncHandler
    {
        public New(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            var path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);

            IDirectoryNode remoteDir = nodeCache.GetRemoteDirectory(path);
            // A cache miss falls back to the replica; remoteDir stays null if neither source has
            // the path.
            if (remoteDir == null)
                RemoteReplica.TryGetDirectoryNode(path, out remoteDir);

            // A remote directory deleted since the event was queued is not an error, so the event
            // counts as handled.
            if (remoteDir == null)
            {
                syncLog.Info("-----> Creating local directory: remote directory does not exist anymore, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            // check if we need to create the local folder
            IDirectoryNode localDir;
            if (LocalReplica.TryGetDirectoryNode(path, out localDir))
            {
                if (localDir.Equals(remoteDir))
                {
                    syncLog.Info("-----> Creating local directory: local and remote directory node are already the same, nothing to do for " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }
                // direcotry does exit locally but has different id -> CONLFICT
                if (!CompareEvent.Force)
                {
                    // The event is recorded locally before the conflict is set on the compare
                    // event and raised, and Conflict is returned so no directory is written.
                    CreateLocalEventInLocalDB(); // create and save local event to process man noty 
                    CompareEvent.SetConflict(new EventConflict(EventType.Conflict, CompareEvent.Event.GetEventType()));
                    InvokeOnConflict(this, SyncHandleEventArgs.GetEventArgs(CompareEvent));
                    syncLog.Info("Conflict creating a local directory:" + CompareEvent.Event.Path + " already exists" + System.Environment.NewLine + "Creating conflict handler");
                    return SyncHandleResult.Conflict;
                }

                // Forced events take the same write path as a missing local directory, with
                // parents created first so AddDirectory has a place to go.
                LocalReplica.CreateParentsForNode(remoteDir.Path);
                LocalReplica.AddDirectory(remoteDir);
                syncLog.Info("-----> Created local directory " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }
            LocalReplica.CreateParentsForNode(remoteDir.Path);
            LocalReplica.AddDirectory(remoteDir);
            syncLog.Info("-----> Created local directory " + CompareEvent.Event.Path);

            return SyncHandleResult.Success;
        }

        public void CreateLocalEventInLocalDB()
        {
            var dbEvent = CompareEvent.Event;
            // The replica event is rooted at the local replica's absolute root path and keeps the
            // event's relative path, type and node type.
            IReplicaEvent replicaEvent = new ReplicaEvent(LocalReplica.Root.Path.Absolute, dbEvent.Path, EventTypeConverter.Convert(dbEvent.GetEventType()),
                SyncPathType.File, dbEvent.GetNodeType());

            // Notifications are paused so the write does not start new change processing, then
            // restored, also when the write throws.
            var notifyBefore = LocalReplica.ReplicaChanges.NotifyEventChanges;
            LocalReplica.ReplicaChanges.NotifyEventChanges = false;
            try
            {
                ClientLocalReplica.ReplicaChanges.CreateEvent(replicaEvent, EventType.Conflict, NodeType.Directory);
            }
            finally
            {
                LocalReplica.ReplicaChanges.NotifyEventChanges = notifyBefore;
            }
        }

        public override string ToString()
        {
            return "Remote Directory New => " + base.ToString();
        }
    }
}
