/*
 * Reverts a local file's metadata change by taking the server's node as the truth. The event's
 * path is resolved into a local and a remote file node, each looked up first in the shared node
 * cache and then in its replica. The handler then does one of three things: nothing, deleting the
 * local file, or writing the remote node's properties locally. Every path that completes returns
 * Success, and failures leave the catch block by rethrow.
 */
using System;
using IO;
using Messaging;
using Messaging.Serialization;
using Logging;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using SoldeLor;
using IO.Path;
using SoldeLor.DB.Models;
using SoldeLor.DB;

namespace SoldeLor.Syncing.Local.File
{
    /// <summary>
    /// Restores the server's metadata for a locally changed file through UpdateNode. File data is
    /// not transferred; the local file is removed when the server copy is gone or access is None.
    /// </summary>
    public class RevertPropertiesUpdated : ClientSyncHandler
    {
        public RevertPropertiesUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {

        }

        protected override SyncHandleResult Handle()
        {
            try
            {
                IPath path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                IO.IFileNode localFileNode;
                // The cache is tried first, and a null from it falls through to the replica
                // lookup; the checks below treat a null here as having no local file.
                localFileNode = this.nodeCache.GetLocalFile(path);
                if (localFileNode == null)
                {
                    LocalReplica.TryGetFileNode(path, out localFileNode);
                }
                IO.IFileNode remoteFileNode;
                remoteFileNode = this.nodeCache.GetRemoteFile(path);
                if (remoteFileNode == null)
                {
                    RemoteReplica.TryGetFileNode(path, out remoteFileNode);
                }
                // A missing remote file leads to removing the local one; when both are missing,
                // the handler succeeds without any change.
                if (remoteFileNode == null)
                {
                    if (localFileNode == null)
                    {
                        syncLog.Info("-----> Revert local file properties updated, Remote and local file does not exist anymore, nothing to do for " + CompareEvent.Event.Path);
                        return SyncHandleResult.Success;
                    }
                    LocalReplica.Delete(path, IO.NodeType.File);
                    syncLog.Info("-----> Revert local file properties updated, remote file does not exist anymore, delete local file " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }
                // Reached only when the remote node exists. Access is checked on the relative path
                // across all search options, and NoAccess deletes the local copy even though the
                // server still has the file.
                if (LocalReplica.Permissions.HighestAccessType(path.ToRelativePath(), AccessControl.SearchOptions.All) == AccessControl.AccessType.NoAccess)
                {
                    LocalReplica.Delete(path, IO.NodeType.File);
                    syncLog.Info("-----> Revert local file properties updated, remote file does not exist anymore, delete local file " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }

                // Hashes are not computed here, so Equals works with whatever values the nodes
                // already carry.
                if (localFileNode != null && localFileNode.Equals(remoteFileNode))
                {
                    syncLog.Info("----->  Revert local file properties updated: local and remote file node are already the same, nothing to do for " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }

                syncLog.Info("-----> Revert local file properties updated " + CompareEvent.Event.Path);
                // Parent folders are created first so that UpdateNode has a location to write to.
                LocalReplica.CreateParentsForNode(remoteFileNode.Path);
                // The remote node is written, not the local one, so the server's properties
                // overwrite the local change.
                LocalReplica.UpdateNode(remoteFileNode);
                syncLog.Info("-----> Reverted local file properties updated " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }
            catch (Exception ex)
            {
                // The SyncException is taken from the exception itself or from one level down in
                // InnerException; deeper nesting is not searched.
                SyncException innerEx = null;
                if (ex is SyncException)
                {
                    innerEx = ex as SyncException;
                }
                else if (ex.InnerException != null && ex.InnerException is SyncException)
                {
                    innerEx = ex.InnerException as SyncException;
                }
                if (innerEx != null)
                {
                    // A conflict on a path with no access removes the local file; every other
                    // failure is rethrown.
                    if (innerEx.Code == global::Messaging.Enum.ResponseCode.Conflict)
                    {
                        // The path is rebuilt because the one from the try block is out of scope.
                        // The same NoAccess test as above decides between deleting the file and
                        // rethrowing.
                        IPath path = this.LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                        if (LocalReplica.Permissions.HighestAccessType(path.ToRelativePath(), AccessControl.SearchOptions.All) == AccessControl.AccessType.NoAccess)
                        {
                            LocalReplica.Delete(path, IO.NodeType.File);
                            syncLog.Info("-----> Revert local file properties update, remote directory does not exist anymore, delete local directory " + CompareEvent.Event.Path);
                            return SyncHandleResult.Success;
                        }
                        throw;
                    }
                    // SyncExceptions whose code is not Conflict are rethrown here without reaching
                    // the error log below.
                    throw;
                }
                // Only exceptions with no SyncException at either level are logged as errors
                // before being rethrown.
                syncLog.Error("Revert local file properties updated failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Prefixes the base description with this handler's kind.
        /// </summary>
        public override string ToString()
        {
            return "Local File Revert Properties Updated => " + base.ToString();
        }
    }
}
