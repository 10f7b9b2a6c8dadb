/*
 * Brings a directory that was newly created on the local side into line with the remote side.
 * Nodes are looked up from the node cache with a replica fallback, and the remote node decides the
 * outcome. For example, a directory created only locally has no remote node, so the local one is
 * deleted. A no-access path is also deleted, equal nodes are left alone, and a differing or
 * missing local node is replaced by the server version. Each handled case returns NodeDeleted, and
 * a server NoAccess error is recovered only when local permissions agree.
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

    public class RevertNew : UploadDataHandler
    {
        public RevertNew(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        { }

        protected override SyncHandleResult Handle()
        {
            try
            {
                IPath path = this.LocalReplica.PathFactory.CreateFromRelativePath(this.CompareEvent.Event.Path);
                // The lookup falls back to the local replica only when the cache returns null.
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

                // If the remote side has no such directory, a local one is deleted; if neither
                // side has it, the method only logs.
                if (serverNode == null)
                {
                    if (localNode == null)
                    {
                        this.syncLog.Info("-----> Revert local directory new, Remote and local directory does not exist anymore, nothing to do for " + this.CompareEvent.Event.Path);
                    }
                    else
                    {
                        this.LocalReplica.Delete(path);
                        this.syncLog.Info("-----> Revert local directory new, remote directory does not exist anymore, delete local directory " + this.CompareEvent.Event.Path);
                    }
                    // NoDeleted is returned for both sub-cases, as it is for every other completed
                    // branch below.
                    return SyncHandleResult.NodeDeleted;
                }

                // Permission is evaluated on the relative path and overrides the equality check
                // that follows.
                AccessType highestAccessType = this.LocalReplica.Permissions.HighestAccessType(path.ToRelativePath());
                if (highestAccessType == AccessType.NoAccess)
                {
                    this.LocalReplica.Delete(path);
                    this.syncLog.Info("-----> Revert local directory delnewete, delte local no access on directory " + this.CompareEvent.Event.Path);
                    return SyncHandleResult.NodeDeleted;
                }

                // Equal nodes need no work, so the method returns without touching the local
                // replica.
                if (serverNode.Equals(localNode))
                {
                    this.syncLog.Info("-----> Revert local directory new: local and remote directory node are already the same, nothing to do for " + this.CompareEvent.Event.Path);
                    return SyncHandleResult.NodeDeleted;
                }

                if (localNode != null)
                {
                    // update metadata and force a recreate of the local structure to match the serverNode equivalent, because we might have deleted parents
                    this.LocalReplica.CreateParentsForNode(serverNode.Path, false);
                    // Parents for the server path are created before the update, so the local node
                    // can be restored even if an ancestor directory was removed.
                    this.LocalReplica.UpdateNode(serverNode);
                    this.syncLog.Info("-----> Restore local directory to server version " + this.CompareEvent.Event.Path);
                    return SyncHandleResult.NodeDeleted;
                }

                // update metadata and force a recreate of the local structure to match the serverNode equivalent, because we might have deleted parents
                this.LocalReplica.CreateParentsForNode(serverNode.Path, false);
                // No local node exists here, so the server node is added rather than updated.
                this.LocalReplica.AddDirectory(serverNode);
                this.syncLog.Info("-----> Revert local directory: Create local directory to match server " + this.CompareEvent.Event.Path);
                return SyncHandleResult.NodeDeleted;
            }
            catch (Exception ex)
            {
                // The exception is unwrapped by one level at most; any other shape is rethrown
                // untouched.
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
                    // Only a NoAccess code is handled, and only when the local permission check
                    // also yields NoAccess; every other case rethrows.
                    if (syncEx.Code == ResponseCode.NoAccess)
                    {
                        IPath path = this.LocalReplica.PathFactory.CreateFromRelativePath(this.CompareEvent.Event.Path);
                        AccessType highestAccessType = this.LocalReplica.Permissions.HighestAccessType(path.ToRelativePath());
                        if (highestAccessType == AccessType.NoAccess)
                        {
                            this.LocalReplica.Delete(path);
                            this.syncLog.Info("-----> Revert local directory new, delte local no access on directory " + this.CompareEvent.Event.Path);
                            return SyncHandleResult.NodeDeleted;
                        }

                        throw;
                    }

                    throw;
                }

                throw;
            }
        }

        public override string ToString()
        {
            return "Local Directory Revert New => " + base.ToString();
        }
    }
}
