/*
 * Pushes property changes of a local directory to the remote replica. Handle finds the local
 * directory, looks for the remote one first in the node cache and then in the remote replica, and
 * calls UpdateNode only when the two nodes do not compare equal.
 */
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.DB.Models;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using System;
using Event = SoldeLor.DB.Models.Event;
using IO.Path;
using Logging;

namespace SoldeLor.Syncing.Local.Directory
{
    public class PropertiesUpdated : ClientSyncHandler
    {
        public PropertiesUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger) : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            IPath path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
            IO.IDirectoryNode localDirectory;
            // A missing local directory ends the event as a success with nothing sent.
            if (!LocalReplica.TryGetDirectoryNode(path, out localDirectory))
            {
                syncLog.Info("-----> Updating remote directory properties: local directory not found, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            IO.IDirectoryNode remoteDirectory;
            remoteDirectory = this.nodeCache.GetRemoteDirectory(path);
            if (remoteDirectory == null)
            {
                // If neither the cache nor the replica has the directory, remoteDirectory is still
                // null when it is compared below.
                RemoteReplica.TryGetDirectoryNode(path, out remoteDirectory);
            }

            if (localDirectory.Equals(remoteDirectory))
            {
                syncLog.Info("-----> Updating remote directory properties: local and remote directory node are already the same, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }
            // UpdateNode receives the local node, so the remote side takes on the local
            // directory's properties.
            RemoteReplica.UpdateNode(localDirectory);
            syncLog.Info("-----> Updated remote directory properties " + CompareEvent.Event.Path);
            return SyncHandleResult.Success;
        }

        public override string ToString()
        {
            return "Local Directory Properies Updated => " + base.ToString();
        }
    }
}
