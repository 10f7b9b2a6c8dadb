/*
 * Undoes a local change to a directory's properties by restoring the server's version of that
 * directory. Handle finds the local and remote nodes, first through the node cache and then the
 * replicas. It then deletes the local directory when the server no longer has it or access is
 * NoAccess, skips equal nodes, and otherwise writes the server node back locally. For example, a
 * local directory with edited metadata and an existing, differing server node takes the UpdateNode
 * branch. A NoAccess SyncException is caught and turned into a local delete only when local
 * permissions agree.
 */
namespace SoldeLor.Syncing.Local.Directory
{
    using Cancellation;
    using DB;
    using Event;
    using IO;
    using IO.Path;
    using global::AccessControl;
    using Logging;
    using global::Messaging;
    using global::Messaging.Enum;
    using Replica;
    using Client.Replica;
    using System;

    public class RevertPropertiesUpdated : ClientSyncHandler
    {
        public RevertPropertiesUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger) { }

        protected override SyncHandleResult Handle()
        {
            try
            {
                IPath path = this.LocalReplica.PathFactory.CreateFromRelativePath(this.CompareEvent.Event.Path);
                // A cache miss is resolved by asking the local replica; null after both lookups
                // means there is no local directory.
                var localNode = nodeCache.GetLocalDirectory(path);
                if (localNode == null)
                {
                    this.LocalReplica.TryGetDirectoryNode(path, out localNode);
                }

                // The remote lookup follows the same cache-first, replica-fallback order as the
                // local one.
                var serverNode = nodeCache.GetRemoteDirectory(path);
                if (serverNode == null)
                {
                    this.RemoteReplica.TryGetDirectoryNode(path, out serverNode);
                }

                // A missing remote node means there is nothing to restore, so the local copy, if
                // any, is deleted.
                if (serverNode == null)
                {
                    if (localNode == null)
                    {
                        this.syncLog.Info("-----> Revert local directory properties updated, Remote and local directory does not exist anymore, nothing to do for " + this.CompareEvent.Event.Path);                        
                    }
                    else
                    {
                        this.LocalReplica.Delete(path);
                        this.syncLog.Info("-----> Revert local directory properties updated, remote directory does not exist anymore, delete local directory " + this.CompareEvent.Event.Path);
                    }
                    return SyncHandleResult.NodeDeleted;
                }

                // This is checked only when the server node exists, and before the equality test,
                // so a NoAccess path loses its local directory even if both nodes match.
                AccessType highestAccessType = this.LocalReplica.Permissions.HighestAccessType(path.ToRelativePath());
                if (highestAccessType == AccessType.NoAccess)
                {
                    this.LocalReplica.Delete(path);
                    this.syncLog.Info("-----> Revert local directory properties updated, delte local no access on directory " + this.CompareEvent.Event.Path);
                    return SyncHandleResult.NodeDeleted;
                }

                // When the nodes already compare equal, no metadata is written.
                if (serverNode.Equals(localNode))
                {
                    this.syncLog.Info("-----> Revert local directory properties updated: local and remote directory node are already the same, nothing to do for " + this.CompareEvent.Event.Path);
                    return SyncHandleResult.NodeDeleted;
                }

                if (localNode != null)
                {
                    // update metadata and force a recreate of the local structure to match the serverNode equivalent, because we might have deleted parents
                    this.LocalReplica.CreateParentsForNode(serverNode.Path, false);
                    // Both nodes exist but differ, so the server node's state replaces the local
                    // node after any missing parents are recreated.
                    this.LocalReplica.UpdateNode(serverNode);
                    this.syncLog.Info("-----> Restore local directory to server version " + this.CompareEvent.Event.Path);
                    return SyncHandleResult.NodeDeleted;
                }

                // update metadata and force a recreate of the local structure to match the serverNode equivalent, because we might have deleted parents
                this.LocalReplica.CreateParentsForNode(serverNode.Path, false);
                // No local node was found, so the directory is created from the server node
                // instead of being updated.
                this.LocalReplica.AddDirectory(serverNode);
                this.syncLog.Info("-----> Revert local directory: Create local directory to match server " + this.CompareEvent.Event.Path);
                // As on every completed path, NodeDeleted is returned whatever action was taken.
                return SyncHandleResult.NodeDeleted;
            }
            catch (Exception ex)
            { 
                // A SyncException is accepted either directly or as the immediate InnerException
                // of what was caught.
                SyncException syncEx = null;
                if(ex is SyncException)
                {
                    syncEx = ex as SyncException;
                }
                else if(ex.InnerException != null && ex.InnerException is SyncException)
                {
                    syncEx = ex.InnerException as SyncException;
                }

                if(syncEx != null)
                {
                    if(syncEx.Code == ResponseCode.NoAccess)
                    {
                        // The path is recomputed because the try block's variable is not in scope
                        // in the catch.
                        IPath path = this.LocalReplica.PathFactory.CreateFromRelativePath(this.CompareEvent.Event.Path);
                        AccessType highestAccessType = this.LocalReplica.Permissions.HighestAccessType(path.ToRelativePath());
                        if (highestAccessType == AccessType.NoAccess)
                        {
                            this.LocalReplica.Delete(path);
                            this.syncLog.Info("-----> Revert local directory properties updated, delte local no access on directory " + this.CompareEvent.Event.Path);
                            return SyncHandleResult.NodeDeleted;
                        }

                        // When local permissions still allow some access, the NoAccess error is
                        // rethrown unchanged.
                        throw;
                    }

                    throw;
                }

                // Exceptions with no SyncException at either level are not handled here.
                throw;
            }                 
        }

        public override string ToString()
        {
            return "Local File Revert Properties Updated => " + base.ToString();
        }
    }
}
