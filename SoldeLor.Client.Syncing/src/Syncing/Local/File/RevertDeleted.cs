/*
 * Reverts a local file deletion by bringing the local file back to the server's version. Handle
 * resolves both file nodes and drops the local copy when the remote file is gone or the user has
 * no access. Otherwise it downloads the remote content, either as an rsync delta applied to an
 * existing local file or as a whole file, and reports progress in thirds to the sync job's
 * EtaAndProgressManager session. SyncException conflicts on inaccessible paths become a local
 * delete, and a finally block clears the signature cache entry for the event's path.
 */
using IO.Path;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.DB.Models;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using System;
using SoldeLor;
using MelneVel;
using Event = SoldeLor.DB.Models.Event;
using Logging;
using SoldeLor.DB;
using Messaging;

namespace SoldeLor.Syncing.Local.File
{
    public class RevertDeleted : ClientDownloadDataHandler
    {
        public RevertDeleted(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger) : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            // Both sizes start at zero because the remote size is only known once Handle has found
            // the remote node.
            RemainingDataSize = TotalDataSize = 0;
            int seconds = 600;
            // The ETA defaults to 600 seconds. When the first value of the bandwidth manager's
            // usage is positive, the ETA becomes TotalDataSize divided by that value and rounded
            // up, using decimal division so fractions are kept; for example, 1000 over 300 gives 4
            // seconds.
            long speed = SSLTcpLib.ConnectionFactory.GetBandwidthManager().GetBandwidthUsage().Item1;
            if (speed > 0)
            {
                seconds = (int)Math.Ceiling(TotalDataSize / (decimal)speed);
            }
            ETA = TimeSpan.FromSeconds(seconds);
        }

        protected override SyncHandleResult Handle()
        {
            try
            {
                IPath path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                IO.IFileNode localFileNode;
                // Nodes come from the sync node cache first and from the replica only on a cache
                // miss; either one may still be null afterwards.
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
                // With no remote file there is nothing to restore, so any leftover local file is
                // deleted to match the server.
                if (remoteFileNode == null)
                {
                    if (localFileNode == null)
                    {
                        syncLog.Info("-----> Revert local file delete, Remote and local file does not exist anymore, nothing to do for " + CompareEvent.Event.Path);
                        return SyncHandleResult.Success;
                    }
                    LocalReplica.Delete(path, IO.NodeType.File);
                    syncLog.Info("-----> Revert local file delete, remote file does not exist anymore, delete local file " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }
                // When the highest access type found with SearchOptions.All is NoAccess, the file
                // is deleted locally instead of restored.
                if (LocalReplica.Permissions.HighestAccessType(path.ToRelativePath(), AccessControl.SearchOptions.All) == AccessControl.AccessType.NoAccess)
                {
                    LocalReplica.Delete(path, IO.NodeType.File);
                    syncLog.Info("-----> Revert local file delete, remote file does not exist anymore, delete local file " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }

                // Progress and ETA figures from here on are based on the remote file's size, the
                // data to be fetched.
                TotalDataSize = remoteFileNode.Size;

                if (localFileNode != null && remoteFileNode != null)
                {
                    // An empty remote hash is calculated first. The local hash is computed only
                    // once a remote hash exists, so the Equals check below can compare hashes
                    // without hashing the local file for nothing.
                    if (String.IsNullOrEmpty(remoteFileNode.Hash))
                    {
                        remoteFileNode = RemoteReplica.CalculateFileHash(remoteFileNode.Path);
                    }
                    if (!String.IsNullOrEmpty(remoteFileNode.Hash) && String.IsNullOrEmpty(localFileNode.Hash))
                    {
                        localFileNode = LocalReplica.CalculateFileHash(localFileNode.Path);
                    }
                }

                //is already the same??
                if (localFileNode != null && localFileNode.Equals(remoteFileNode))
                {
                    syncLog.Info("-----> Revert delete local file : local and remote file node are already the same, nothing to do for " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }

                //get delta
                var rSyncConfig = MelneVel.RSyncConfigurations.Instance.GetConfig(MelneVel.RSyncConfigurationKeys.Default);
                // The delta path needs an existing local file; RequiresRsync decides from the
                // remote path and both sizes whether it is taken.
                if (localFileNode != null && rSyncConfig.RequiresRsync(remoteFileNode.Path.Absolute, remoteFileNode.Size, localFileNode.Size))
                {
                    // Progress moves in integer thirds of TotalDataSize. For 10 bytes, fSizePart
                    // is 3, so processed goes to 3 and then 6, with 7 and then 4 remaining, and
                    // ends at 10 with 0 remaining.
                    long fSizePart = TotalDataSize / 3;
                    var signature = LocalReplica.GetFileSignature(localFileNode.Path);
                    ProcessedDataSize = fSizePart;
                    RemainingDataSize = TotalDataSize - ProcessedDataSize;
                    base.Progress = 33.33;
                    EtaAndProgressManager.Instance.GetSessionByGuid(base.SyncId).UpdateHandler(this);

                    MelneVel.DornevioFile.NmdFileDelta delta;
                    // For a signature that needs chunking, the signature is put into the shared
                    // signature cache under the relative path and the delta is requested by path
                    // alone; otherwise the signature travels with the request.
                    if (rSyncConfig.NeedsChunking(signature))
                    {
                        MelneVel.DornevioFile.NmdFileSignatureCache.Instance.AddToCache(localFileNode.Path.Relative, signature);
                        delta = RemoteReplica.GetFileDelta(localFileNode.Path.Relative);
                    }
                    else
                    {
                        delta = RemoteReplica.GetFileDelta(localFileNode.Path, signature);
                    }

                    ProcessedDataSize = fSizePart * 2;
                    RemainingDataSize = TotalDataSize - ProcessedDataSize;
                    base.Progress = 66.66;
                    EtaAndProgressManager.Instance.GetSessionByGuid(base.SyncId).UpdateHandler(this);

                    // A delta of size zero means there are no rsync changes to apply, so the
                    // handler succeeds without writing.
                    if (delta.Size == 0)
                    {
                        syncLog.Info("-----> Revertig delete for " + CompareEvent.Event.Path + " aborted no rsync changes -> return success");
                        return SyncHandleResult.Success;
                    }

                    //apply delta or download
                    if (rSyncConfig.RequiresRsync(localFileNode.Size, delta))
                    {
                        syncLog.Info("-----> Revertig delete local file data " + CompareEvent.Event.Path + " rsync");
                        // Parents are created before writing, since a deleted file's directory may
                        // no longer exist locally.
                        LocalReplica.CreateParentsForNode(remoteFileNode.Path);
                        LocalReplica.UpdateFileRsync(remoteFileNode, RemoteReplica, delta);
                    }
                    else
                    {
                        syncLog.Info("-----> Revertig delete local file data " + CompareEvent.Event.Path);
                        LocalReplica.CreateParentsForNode(remoteFileNode.Path);
                        LocalReplica.UpdateFile(remoteFileNode, RemoteReplica);
                    }
                    ProcessedDataSize = TotalDataSize;
                    RemainingDataSize = 0;
                }
                else //file doesnt exist locally or delta is too big
                {
                    // Without a local file the remote node is added as new; a local file that
                    // skipped the delta path is overwritten with a full download.
                    LocalReplica.CreateParentsForNode(remoteFileNode.Path);
                    if (localFileNode == null)
                    {
                        syncLog.Info("-----> Revertig delete local file to server version local file not found, adding as new " + CompareEvent.Event.Path);
                        LocalReplica.AddFile(remoteFileNode, RemoteReplica);
                    }
                    else
                    {
                        syncLog.Info("----->  Revertig delete local file to server version updating local file data " + CompareEvent.Event.Path);
                        LocalReplica.UpdateFile(remoteFileNode, RemoteReplica);
                    }
                }
                syncLog.Info("----->  Revertig delete local file to server version updated local file data " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }
            catch (Exception ex)
            {
                SyncException innerEx = null;
                // The SyncException is taken from the exception itself or from its direct
                // InnerException only; deeper nesting is not searched.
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
                    // A Conflict response on a path the user cannot access is resolved by deleting
                    // the local file and returning success. Any other SyncException is rethrown
                    // without being logged here.
                    if (innerEx.Code == global::Messaging.Enum.ResponseCode.Conflict)
                    {
                        IPath path = this.LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                        if (LocalReplica.Permissions.HighestAccessType(path.ToRelativePath(), AccessControl.SearchOptions.All) == AccessControl.AccessType.NoAccess)
                        {
                            LocalReplica.Delete(path, IO.NodeType.File);
                            syncLog.Info("-----> Revert local file delete, remote file does not exist anymore, delete local file " + CompareEvent.Event.Path);
                            return SyncHandleResult.Success;
                        }
                        throw;
                    }
                    throw;
                }
                syncLog.Error("Revert local file delete failed", ex);
                throw;
            }
            finally
            {
                // Runs on every exit, including early returns where nothing was cached, so no
                // signature stays cached under the event's path after the handler.
                MelneVel.DornevioFile.NmdFileSignatureCache.Instance.RemoveFromCache(CompareEvent.Event.Path);
            }
        }

        public override string ToString()
        {
            return "Local File Revert Delete => " + base.ToString();
        }
    }
}
