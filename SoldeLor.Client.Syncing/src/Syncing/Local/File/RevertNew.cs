/*
 * Reverts a locally created file to the server's state. If the server has no such file, the local
 * one is deleted; otherwise the local file is replaced by, or rebuilt from, the remote version.
 * Handle resolves both nodes, checks access and compares hashes. It then applies an rsync delta to
 * the existing local file or downloads the whole remote file, reporting progress in thirds to the
 * sync job's EtaAndProgressManager session. A SyncException with a Conflict code ends in a local
 * delete when the path is inaccessible, and the finally block clears the signature cache entry for
 * the event's path.
 */
using System;
using MelneVel;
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
    public class RevertNew : ClientUploadDataHandler
    {
        public RevertNew(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger) : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            try
            {
                IPath path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                IO.IFileNode localFileNode;
                // Each node is read from the sync node cache and fetched from its replica only
                // when the cache has none; a null after both lookups means the file is absent
                // there.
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
                // A missing remote file means the new local file has no server counterpart, so
                // reverting it means removing it locally, or doing nothing if it is already gone.
                if (remoteFileNode == null)
                {
                    if (localFileNode == null)
                    {
                        syncLog.Info("-----> Revert local file new, Remote and local file does not exist anymore, nothing to do for " + CompareEvent.Event.Path);
                        return SyncHandleResult.Success;
                    }
                    LocalReplica.Delete(path, IO.NodeType.File);
                    syncLog.Info("-----> Revert local file new, remote file does not exist anymore, delete local file " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }
                // NoAccess as the highest access type across all search options also removes the
                // local file rather than fetching the server copy.
                if (LocalReplica.Permissions.HighestAccessType(path.ToRelativePath(), AccessControl.SearchOptions.All) == AccessControl.AccessType.NoAccess)
                {
                    LocalReplica.Delete(path, IO.NodeType.File);
                    syncLog.Info("-----> Revert local file new, remote file does not exist anymore, delete local file " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }

                // The remote size drives all progress figures below, because the remote content is
                // what gets transferred.
                TotalDataSize = remoteFileNode.Size;

                if (localFileNode != null && remoteFileNode != null)
                {
                    // Hashes are filled in before comparing: the remote one when empty, and the
                    // local one only when a remote hash is available to compare against.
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
                    syncLog.Info("-----> Revert new local file : local and remote file node are already the same, nothing to do for " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }

                //get delta
                var rSyncConfig = MelneVel.RSyncConfigurations.Instance.GetConfig(MelneVel.RSyncConfigurationKeys.Default);
                // Only an existing local file can serve as an rsync base; otherwise, or when
                // RequiresRsync declines, the full-download branch runs.
                if (localFileNode != null && rSyncConfig.RequiresRsync(remoteFileNode.Path.Absolute, remoteFileNode.Size, localFileNode.Size))
                {
                    // Integer division sets each progress step: a 100-byte file gives fSizePart
                    // 33, so processed reads 33 and then 66 before jumping to 100.
                    long fSizePart = TotalDataSize / 3;
                    var signature = LocalReplica.GetFileSignature(localFileNode.Path);
                    ProcessedDataSize = fSizePart;
                    RemainingDataSize = TotalDataSize - ProcessedDataSize;
                    base.Progress = 33.33;
                    EtaAndProgressManager.Instance.GetSessionByGuid(base.SyncId).UpdateHandler(this);

                    MelneVel.DornevioFile.NmdFileDelta delta;
                    // Large signatures are placed in the signature cache under the relative path
                    // so the delta can be requested by path; small ones are sent directly.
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

                    // Zero delta size means rsync found no changes, and the handler returns
                    // success without touching the file.
                    if (delta.Size == 0)
                    {
                        syncLog.Info("-----> Revertig new for " + CompareEvent.Event.Path + " aborted no rsync changes -> return success");
                        return SyncHandleResult.Success;
                    }

                    //apply delta or download
                    if (rSyncConfig.RequiresRsync(localFileNode.Size, delta))
                    {
                        syncLog.Info("-----> Revertig new local file data " + CompareEvent.Event.Path + " rsync");
                        LocalReplica.CreateParentsForNode(remoteFileNode.Path);
                        LocalReplica.UpdateFileRsync(remoteFileNode, RemoteReplica, delta);
                    }
                    else
                    {
                        syncLog.Info("-----> Revertig new local file data " + CompareEvent.Event.Path);
                        LocalReplica.CreateParentsForNode(remoteFileNode.Path);
                        LocalReplica.UpdateFile(remoteFileNode, RemoteReplica);
                    }
                    ProcessedDataSize = TotalDataSize;
                    RemainingDataSize = 0;
                }
                else //file doesnt exist locally or delta is too big
                {
                    // The local parent directories are ensured before either the add or the update
                    // writes the file.
                    LocalReplica.CreateParentsForNode(remoteFileNode.Path);
                    if (localFileNode == null)
                    {
                        syncLog.Info("-----> Revertig new local file to server version local file not found, adding as new " + CompareEvent.Event.Path);
                        LocalReplica.AddFile(remoteFileNode, RemoteReplica);
                    }
                    else
                    {
                        syncLog.Info("----->  Revertig new local file to server version updating local file data " + CompareEvent.Event.Path);
                        LocalReplica.UpdateFile(remoteFileNode, RemoteReplica);
                    }
                }
                syncLog.Info("----->  Revertig new local file to server version updated local file data " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }
            catch (Exception ex)
            {
                // Only the exception itself or its immediate InnerException is checked for a
                // SyncException.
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
                    // A Conflict code on a path without access becomes a local delete and success.
                    // Every other SyncException is rethrown as is, and other exceptions are logged
                    // before rethrowing.
                    if (innerEx.Code == global::Messaging.Enum.ResponseCode.Conflict)
                    {
                        IPath path = this.LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                        if (LocalReplica.Permissions.HighestAccessType(path.ToRelativePath(), AccessControl.SearchOptions.All) == AccessControl.AccessType.NoAccess)
                        {
                            LocalReplica.Delete(path, IO.NodeType.File);
                            syncLog.Info("-----> Revert local file new, remote file does not exist anymore, delete local file " + CompareEvent.Event.Path);
                            return SyncHandleResult.Success;
                        }
                        throw;
                    }
                    throw;
                }
                syncLog.Error("Revert local file new failed", ex);
                throw;
            }
            finally
            {
                // Because this is a finally block, the cache entry is removed on success, early
                // return and exception alike.
                MelneVel.DornevioFile.NmdFileSignatureCache.Instance.RemoveFromCache(CompareEvent.Event.Path);
            }
        }

        public override string ToString()
        {
            return "Local File Revert New => " + base.ToString();
        }
    }
}
