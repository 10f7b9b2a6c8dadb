/*
 * Puts a locally deleted directory back into the state the remote side holds for the same path.
 * Handle finds the local and remote directory nodes, first in the shared node cache and then in
 * each replica, and then takes one outcome. It deletes the local directory when the remote one is
 * gone or the path has no access, does nothing when both nodes are equal, and otherwise updates or
 * recreates the local node from the server node. A NoAccess sync error becomes a local delete only
 * when local permissions also report NoAccess.
 */
namespace SoldeLor.Syncing.Local.Directory
{
    using Cancellation;
    using DB;
    using Event;
    using IO.Path;
    using global::AccessControl;
    using Logging;
    using global::Messaging;
    using global::Messaging.Enum;
    using Replica;
    using Client.Replica;
    using System;
    using System.IO;

    public class RevertDeleted : ClientSyncHandler
    {
        public RevertDeleted(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        { }

        protected override SyncHandleResult Handle()
        {
            try
            {
                IPath path = this.LocalReplica.PathFactory.CreateFromRelativePath(this.CompareEvent.Event.Path);
                // The cache is tried first; the replica lookup runs only on a cache miss, and a
                // null from both means the directory is absent on that side.
                var localNode = nodeCache.GetLocalDirectory(path);
                if (localNode == null)
                {
                    this.LocalReplica.TryGetDirectoryNode(path, out localNode);
                }

                var serverNode = nodeCache.GetRemoteDirectory(path);
                if (serverNode == null)
                {
                    this.RemoteReplica.TryGetDirectoryNode(path, out serverNode);
                }

                // The remote node is the target state, so without it nothing can be restored and
                // any local directory is removed; permissions are not checked on this path.
                if (serverNode == null)
                {
                    if (localNode == null)
                    {
                        this.syncLog.Info("-----> Revert local directory delete, Remote and local directory does not exist anymore, nothing to do for " + this.CompareEvent.Event.Path);
                    }
                    else
                    {
                        this.LocalReplica.Delete(path);
                        this.syncLog.Info("-----> Revert local directory delete, remote directory does not exist anymore, delete local directory " + this.CompareEvent.Event.Path);
                    }
                    // Every completed path in this method returns NodeDeleted, so the result does
                    // not tell the caller which action was taken.
                    return SyncHandleResult.NodeDeleted;
                }

                // This runs only once the remote node exists, and it comes before the equality
                // test, so a NoAccess path is deleted locally even when both nodes match.
                AccessType highestAccessType = this.LocalReplica.Permissions.HighestAccessType(path.ToRelativePath());
                if (highestAccessType == AccessType.NoAccess)
                {
                    this.LocalReplica.Delete(path);
                    this.syncLog.Info("-----> Revert local directory delete, delte local no access on directory " + this.CompareEvent.Event.Path);
                    return SyncHandleResult.NodeDeleted;
                }

                if (serverNode.Equals(localNode))
                {
                    this.syncLog.Info("-----> Revert local directory delete: local and remote directory node are already the same, nothing to do for " + this.CompareEvent.Event.Path);
                    return SyncHandleResult.NodeDeleted;
                }

                if (localNode != null)
                {
                    // update metadata and force a recreate of the local structure to match the serverNode equivalent, because we might have deleted parents
                    this.LocalReplica.CreateParentsForNode(serverNode.Path, false);
                    // This branch is taken when a local node exists but differs from the server
                    // node. Parents are ensured first, then the local node is overwritten with the
                    // server node.
                    this.LocalReplica.UpdateNode(serverNode);
                    this.syncLog.Info("-----> Restore local directory to server version " + this.CompareEvent.Event.Path);
                    return SyncHandleResult.NodeDeleted;
                }

                // update metadata and force a recreate of the local structure to match the serverNode equivalent, because we might have deleted parents
                this.LocalReplica.CreateParentsForNode(serverNode.Path, false);
                // This is reached when no local node was found, so the server directory is added
                // as new after its parent chain has been recreated.
                this.LocalReplica.AddDirectory(serverNode);
                this.syncLog.Info("-----> Revert local directory: Create local directory to match server " + this.CompareEvent.Event.Path);
                return SyncHandleResult.NodeDeleted;
            }
            catch (Exception ex)
            {
                // Recovery is tried only for a SyncException, thrown directly or wrapped exactly
                // one level deep as InnerException.
                SyncException syncEx = null;
                if (ex is SyncException)
                {
                    syncEx = ex as SyncException;
                }
                else if (ex.InnerException != null && ex.InnerException is SyncException)
                {
                    syncEx = ex.InnerException as SyncException;
                }

                if (syncEx != null)
                {
                    if (syncEx.Code == ResponseCode.NoAccess)
                    {
                        // The path is rebuilt here because the one from the try block is out of
                        // scope.
                        IPath path = this.LocalReplica.PathFactory.CreateFromRelativePath(this.CompareEvent.Event.Path);
                        AccessType highestAccessType = this.LocalReplica.Permissions.HighestAccessType(path.ToRelativePath());
                        if (highestAccessType == AccessType.NoAccess)
                        {
                            this.LocalReplica.Delete(path);
                            this.syncLog.Info("-----> Revert local directory delete, delte local no access on directory " + this.CompareEvent.Event.Path);
                            return SyncHandleResult.NodeDeleted;
                        }

                        // A bare throw rethrows the caught exception with its stack intact, even
                        // when the SyncException was only its inner exception.
                        throw;
                    }

                    throw;
                }

                throw;
            }
        }

        public override string ToString()
        {
            return "Local Directory Revert Delete => " + base.ToString();
        }
    }
}
