/*
 * Propagates a newly created local directory to the remote replica. Handle looks up the local
 * directory, then the cached remote one. If no remote directory exists, the local one is added
 * remotely; if an equal one exists, nothing happens; if a differing one exists, the outcome
 * depends on the event's Force flag. Without Force, CreateRemoteEventInLocalDB records a conflict
 * event in the local database before the compare event is marked as conflicted and conflict
 * listeners are invoked.
 */
using IO;
using IO.Path;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.DB.Models;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using System;
using Event = SoldeLor.DB.Models.Event;
using SoldeLor.DB;
using Logging;

namespace SoldeLor.Syncing.Local.Directory
{
    using Event = SoldeLor.DB.Models.Event;

    public class New : ClientSyncHandler
    {
        public New(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger) : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            IPath path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
            IO.IDirectoryNode localDirectory;
            // A local directory that is gone by the time the event is handled is not an error; the
            // event counts as handled with nothing sent.
            if(!LocalReplica.TryGetDirectoryNode(path, out localDirectory))
            {
                syncLog.Info("-----> Can't create remote directory: local does not exist " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            IO.IDirectoryNode remoteDirectory;
            // The remote node is taken from the sync node cache only; a null here sends the method
            // to the plain add branch below.
            remoteDirectory = this.nodeCache.GetRemoteDirectory(path);

            if (remoteDirectory != null)
            {
                // Reached only if TryGetDirectoryNode reported success but handed back null; that
                // case is also treated as nothing to do.
                if (localDirectory == null)
                {
                    syncLog.Info("-----> Local Directory doesn't exist nothing to do " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }

                if (localDirectory.Equals(remoteDirectory))
                {
                    syncLog.Info("-----> Creating remote directory: local and remote directory node are already the same, nothing to do for " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }
                
                // Force lets the local directory win. Without it, a differing remote directory is
                // reported as a conflict rather than overwritten.
                if (!CompareEvent.Force)
                {
                    CreateRemoteEventInLocalDB();
                    // The conflict pairs the event's original type with DB.EventType.Conflict.
                    CompareEvent.SetConflict(new EventConflict(CompareEvent.Event.GetEventType(), DB.EventType.Conflict));
                    this.InvokeOnConflict(this, SyncHandleEventArgs.GetEventArgs(CompareEvent));

                    syncLog.Info("Conflict creating a remote directory:" + CompareEvent.Event.Path + " already exists" + Environment.NewLine + "Creating conflict handler");
                    return SyncHandleResult.Conflict;
                }

                RemoteReplica.AddDirectory(localDirectory);
                syncLog.Info("-----> Created remote directory " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }
            else if (localDirectory != null)
            {
                RemoteReplica.AddDirectory(localDirectory);
                syncLog.Info("-----> Created remote directory " + CompareEvent.Event.Path);
            }
            else
            {
                syncLog.Info("-----> Can't create remote directory - local does not exist " + CompareEvent.Event.Path);
            }
            return SyncHandleResult.Success;
        }

        /// <summary>
        /// Writes a Conflict event for the directory into the local replica's change store. The
        /// event is built from the compare event's path, its converted event type and node type,
        /// with the local root's absolute path as base.
        /// </summary>
        public void CreateRemoteEventInLocalDB()
        {
            Event dbEvent = this.CompareEvent.Event;
            IReplicaEvent replicaEvent = new ReplicaEvent(LocalReplica.Root.Path.Absolute, dbEvent.Path, EventTypeConverter.Convert(dbEvent.GetEventType()), SyncPathType.UpdatedPath, dbEvent.GetNodeType());
            // The current value is saved rather than assumed to be true, so the caller's
            // notification setting is restored exactly as it was.
            bool notifyBefore = LocalReplica.ReplicaChanges.NotifyEventChanges;
            // The flag is put back in a finally, so a CreateEvent that throws does not leave it
            // false.
            LocalReplica.ReplicaChanges.NotifyEventChanges = false;
            try
            {
                ClientLocalReplica.ReplicaChanges.CreateEvent(replicaEvent, DB.EventType.Conflict, NodeType.Directory);
            }
            finally
            {
                LocalReplica.ReplicaChanges.NotifyEventChanges = notifyBefore;
            }
        }

        public override string ToString()
        {
            return "Local Directory New => " + base.ToString();
        }
    }
}
