/*
 * Overwrites a local file with the server's version, in the reverse direction from the upload
 * handlers. The constructor sizes the job from the cached or freshly read remote node and
 * estimates an ETA from the highest download rate. Handle deletes the local copy when the remote
 * file is gone or the path has NoAccess. It skips matching files after filling in missing hashes,
 * and otherwise downloads either a delta computed against a local signature or the whole file. A
 * SyncException carrying FILE_NOT_FOUND is turned into a local delete under NoAccess, and
 * RemoveFromCache is called on the signature cache with the event path on every exit.
 */
using System;

using Logging;
using Messaging;
using Messaging.Enum;
using MelneVel;
using MelneVel.DornevioFile;
using SSLTcpLib;
using SoldeLor.Client.Replica;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.Event;
using SoldeLor.Replica;
using SoldeLor.Syncing.Local;
using SoldeLor.Syncing.Local.File;

namespace SoldeLor.Syncing.Local.File
{
    /// <summary>
    /// Download handler; its size, progress and ETA figures describe data coming from the server.
    /// </summary>
    public class RevertDataUpdated : DownloadDataHandler
    {

        public RevertDataUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal,
                                    IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            // Metrics Initialisation
            // Base parameters that need to be accessible as soon as the handler is created (for the metrics)
            try
            {
                var relPath = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                // The remote size drives the metrics because data flows down; a cache miss is
                // filled from the remote replica and the node is cached.
                IO.IFileNode remoteFile = nodeCache.GetRemoteFile(relPath);
                if (remoteFile != null)
                {
                    TotalDataSize = remoteFile.Size;
                }
                else
                {
                    if (RemoteReplica.TryGetFileNode(relPath, out var fileNode))
                    {
                        nodeCache.AddRemote(fileNode);
                        TotalDataSize = fileNode.Size;
                    }
                }
                RemainingDataSize = TotalDataSize;

                // raw calculation of the eta by using the estimated bandwith usage
                int seconds = 600;
                // The first tuple element is the highest download rate; a size of 5000 at 2000
                // gives Ceiling(2.5) = 3 seconds, and with no rate the ETA stays at 600.
                var (highestDownload, _, _) = ConnectionFactory.GetBandwidthManager().GetBandwidthUsage();
                if (highestDownload > 0)
                {
                    seconds = (int)Math.Ceiling(TotalDataSize / (decimal)highestDownload);
                }
                ETA = TimeSpan.FromSeconds(seconds);
            }
            catch (System.Exception e)
            {
                // A failure in sizing leaves a ten-minute ETA and is logged only at debug level.
                ETA = TimeSpan.FromMinutes(10);
                syncLog.Debug("Getting remote file size failed weight temp size is 0");
            }
        }

        protected override SyncHandleResult Handle()
        {
            try
            {
                var relPath = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                // Both nodes are resolved again, cache before replica, because they may have
                // changed since construction.
                IO.IFileNode localFile = nodeCache.GetLocalFile(relPath);
                if (localFile == null)
                {
                    LocalReplica.TryGetFileNode(relPath, out localFile);
                }

                IO.IFileNode remoteFile = nodeCache.GetRemoteFile(relPath);
                if (remoteFile == null)
                {
                    RemoteReplica.TryGetFileNode(relPath, out remoteFile);
                }

                // With no remote file there is nothing to revert to, so the local copy is deleted
                // if it exists; when both are missing the handler succeeds without acting.
                if (remoteFile == null)
                {
                    if (localFile == null)
                    {
                        syncLog.Info($"-----> Revert local file data update, Remote and local file does not exist anymore, nothing to do for {CompareEvent.Event.Path}");
                        return SyncHandleResult.Success;
                    }
                    LocalReplica.Delete(relPath, IO.NodeType.File);
                    syncLog.Info($"-----> Revert local file data update, remote file does not exist anymore, delete local file {CompareEvent.Event.Path}");
                    return SyncHandleResult.Success;
                }

                // A path whose highest local access type is NoAccess is deleted locally instead of
                // downloaded.
                if (LocalReplica.Permissions.HighestAccessType(relPath.ToRelativePath()) == AccessControl.AccessType.NoAccess)
                {
                    LocalReplica.Delete(relPath, IO.NodeType.File);
                    syncLog.Info($"-----> Revert local file data update, remote file does not exist anymore, delete local file {CompareEvent.Event.Path}");
                    return SyncHandleResult.Success;
                }
                // Uses the size of the server copy, since that is what gets written locally.
                TotalDataSize = remoteFile.Size;

                // Getting the hash is not too expensive, doing it now because it could avoid syncing content that has not changed
                if (localFile != null && remoteFile != null)
                {
                    // The remote hash is computed first, and the local one only when a remote hash
                    // exists to match against.
                    if (string.IsNullOrEmpty(remoteFile.Hash))
                    {
                        remoteFile = RemoteReplica.CalculateFileHash(remoteFile.Path);
                    }
                    if (!string.IsNullOrEmpty(remoteFile.Hash) && string.IsNullOrEmpty(localFile.Hash))
                    {
                        localFile = LocalReplica.CalculateFileHash(localFile.Path);
                    }
                }

                // both local and remote are already the same files
                if (localFile != null && localFile.Equals(remoteFile))
                {
                    syncLog.Info($"-----> Revert data updated local file : local and remote file node are already the same, nothing to do for {CompareEvent.Event.Path}");
                    return SyncHandleResult.Success;
                }

                // Delta transfer is considered only when a local copy exists to diff against; the
                // arguments are the remote absolute path, the remote size and then the local size.
                var rsyncConfig = RSyncConfigurations.Instance.GetConfig(RSyncConfigurationKeys.GenericRsyncConfigurationKey);
                if (localFile != null && rsyncConfig.RequiresRsync(remoteFile.Path.Absolute, remoteFile.Size, localFile.Size))
                {
                    // adapt for Signature
                    long accumulatedProgress = TotalDataSize / 3;
                    // The signature is taken from the local file and the remote side produces the
                    // delta; progress steps in thirds, so a size of 600 reports 200 and then 400
                    // processed.
                    NmdFileSignature fileSignature = LocalReplica.GetFileSignature(localFile.Path);
                    ProcessedDataSize = accumulatedProgress;
                    RemainingDataSize = TotalDataSize - ProcessedDataSize;
                    Progress = 33.33;
                    EtaAndProgressManager.Instance.GetSessionByGuid(SyncId).UpdateHandler(this);
                    NmdFileDelta deltaFile;
                    // A signature that needs chunking is put in the shared signature cache under
                    // the relative path, and GetFileDelta is called with only that path; a smaller
                    // signature is sent along directly.
                    if (rsyncConfig.NeedsChunking(fileSignature))
                    {
                        NmdFileSignatureCache.Instance.AddToCache(localFile.Path.Relative, fileSignature);
                        deltaFile = RemoteReplica.GetFileDelta(localFile.Path.Relative);
                    }
                    else
                    {
                        deltaFile = RemoteReplica.GetFileDelta(localFile.Path, fileSignature);
                    }
                    ProcessedDataSize = accumulatedProgress * 2;
                    RemainingDataSize = TotalDataSize - ProcessedDataSize;
                    Progress = 66.66;
                    EtaAndProgressManager.Instance.GetSessionByGuid(SyncId).UpdateHandler(this);
                    // An empty delta means the local copy already matches the server, so nothing
                    // is written; otherwise a second RequiresRsync check against the local size
                    // chooses between applying the delta and a full download.
                    if (deltaFile.Size == 0)
                    {
                        syncLog.Info($"-----> Revertig data updated for {CompareEvent.Event.Path} aborted no rsync changes -> return success");
                        return SyncHandleResult.Success;
                    }
                    else if (rsyncConfig.RequiresRsync(localFile.Size, deltaFile))
                    {
                        syncLog.Info($"-----> Revertig data updated local file data {CompareEvent.Event.Path} rsync");

                        // this prevents a false result of the directory does not exist
                        LocalReplica.CreateParentsForNode(remoteFile.Path);
                        LocalReplica.UpdateFileRsync(remoteFile, RemoteReplica, deltaFile);
                    }
                    else
                    {
                        syncLog.Info($"-----> Revertig data updated local file data {CompareEvent.Event.Path}");

                        // this prevents a false result of the directory does not exist
                        LocalReplica.CreateParentsForNode(remoteFile.Path);
                        // performing sync without rsync-file
                        LocalReplica.UpdateFile(remoteFile, RemoteReplica);
                    }

                    // Marks the job complete, on the delta path only.
                    ProcessedDataSize = TotalDataSize;
                    RemainingDataSize = 0;
                }
                else
                {
                    // this prevents a false result of the directory does not exist
                    LocalReplica.CreateParentsForNode(remoteFile.Path);

                    // Without a local copy the server file is added as new; otherwise its content
                    // replaces the local file.
                    if (localFile == null)
                    {
                        syncLog.Info($"-----> Revertig data updated local file to server version local file not found, adding as new {CompareEvent.Event.Path}");
                        LocalReplica.AddFile(remoteFile, RemoteReplica);
                    }
                    else
                    {
                        syncLog.Info($"----->  Revertig data updated local file to server version updating local file data {CompareEvent.Event.Path}");
                        LocalReplica.UpdateFile(remoteFile, RemoteReplica);
                    }
                }
                syncLog.Info($"----->  Revertig data updated local file to server version updated local file data {CompareEvent.Event.Path}");

                return SyncHandleResult.Success;
            }
            catch (System.Exception e)
            {
                // A SyncException is picked up when it is the exception itself or its direct
                // InnerException; deeper nesting is not searched.
                SyncException syncerr = null;
                if (e is SyncException)
                {
                    syncerr = e as SyncException;
                }
                else if (e.InnerException != null && e.InnerException is SyncException)
                {
                    syncerr = e.InnerException as SyncException;
                }

                if (syncerr != null)
                {
                    // Only FILE_NOT_FOUND on a path with NoAccess is recovered, by deleting the
                    // local file and reporting success; every other code, and FILE_NOT_FOUND with
                    // some access, is rethrown without the error log below.
                    switch(syncerr.Code)
                    {
                        case ResponseCode.FILE_NOT_FOUND:
                            var relPath = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                            if (LocalReplica.Permissions.HighestAccessType(relPath.ToRelativePath()) == AccessControl.AccessType.NoAccess)
                            {
                                LocalReplica.Delete(relPath, IO.NodeType.File);
                                syncLog.Info($"-----> Revert local file data update, remote file does not exist anymore, delete local file {CompareEvent.Event.Path}");
                                return SyncHandleResult.Success;
                            }
                            else
                            {
                                throw;
                            }
                        default:
                            throw;
                    }
                }

                // Reached only for exceptions with no SyncException at either level; these are
                // logged and rethrown.
                syncLog.Error($"Revert local file data update failed", e);
                throw;
            }
            finally
            {
                // Runs on every exit, the recovered FILE_NOT_FOUND case included, to drop any
                // cached signature for the event path.
                NmdFileSignatureCache.Instance.RemoveFromCache(CompareEvent.Event.Path);
            }
        }

        public override string ToString()
        {
            return $"Local File Revert Data Updated => {base.ToString()}";
        }
    }
}
