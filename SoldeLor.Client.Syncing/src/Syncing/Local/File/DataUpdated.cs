/*
 * Pushes the content of a locally changed file to the remote replica. The constructor sizes the
 * job from the cached or freshly read local node and estimates an ETA from the highest upload
 * rate, so metrics exist before Handle runs. Handle resolves both nodes again, from the node cache
 * first and the replicas second. It fills in missing hashes so that equal files are skipped, then
 * sends either the whole file or an rsync-style delta built against a remote signature. Progress
 * is reported in thirds through the session found by SyncId, and RemoveFromCache is called with
 * the event path whether Handle returns or throws.
 */
using System;

using Logging;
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

namespace SoldeLor.Syncing.Local.File
{
    /// <summary>
    /// Upload handler for a change in a file's content; it sets the inherited size, progress and
    /// ETA figures that the progress session reads.
    /// </summary>
    public class DataUpdated : UploadDataHandler
    {
        /// <summary>
        /// Exposes the handler itself through the ISyncHandler interface.
        /// </summary>
        public ISyncHandler Handler => this;

        public DataUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent,
                           IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            // Metrics Initialisation
            // Base parameters that need to be accessible as soon as the handler is created (for the metrics)
            try
            {
                // The size comes from the node cache first; on a miss the local replica is queried
                // and the node is cached so Handle can reuse it. If neither has the file,
                // TotalDataSize keeps whatever value it had.
                var relPath = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                IO.IFileNode localnode = nodeCache.GetLocalFile(relPath);
                if (localnode != null)
                {
                    TotalDataSize = localnode.Size;
                }
                else
                {
                    if (LocalReplica.TryGetFileNode(relPath, out var fileNode))
                    {
                        nodeCache.AddLocal(fileNode);
                        TotalDataSize = fileNode.Size;
                    }
                }
                RemainingDataSize = TotalDataSize;

                // raw calculation of the eta by using the estimated bandwith usage
                int seconds = 600;
                // The middle element of the usage tuple is read as the highest upload rate; with
                // no rate known, the 600-second default stands.
                var (_, highestUpload, _) = ConnectionFactory.GetBandwidthManager().GetBandwidthUsage();
                if (highestUpload > 0)
                {
                    // Rounded up after decimal division, so a size of 2500 at a rate of 1000 gives
                    // Ceiling(2.5) = 3 seconds.
                    seconds = (int)Math.Ceiling(TotalDataSize / (decimal)highestUpload);
                }
                ETA = TimeSpan.FromSeconds(seconds);
            }
            catch (System.Exception e)
            {
                // Any failure in sizing or in the bandwidth lookup leaves a fixed ten-minute ETA;
                // the exception is logged at debug level and not rethrown.
                ETA = TimeSpan.FromMinutes(10);
                syncLog.Debug("Getting remote file size failed weight temp size is 0");
            }
        }

        protected override SyncHandleResult Handle()
        {
            try
            {
                // Nodes are resolved again here because the file may have changed since
                // construction: cache first, replica as fallback.
                var relPath = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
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
                // A file deleted locally after the event was queued counts as success rather than
                // as an error.
                if (localFile == null)
                {
                    syncLog.Info($"-----> Updating remote file: local file does not exist anymore, nothing to do for {relPath.Relative}");
                    return SyncHandleResult.Success;
                }

                // Refreshes the size from the current node, which may differ from the
                // constructor's estimate.
                TotalDataSize = localFile.Size;

                if (remoteFile != null)
                {
                    // Getting the hash is not too expensive, doing it now because it could avoid syncing content that has not changed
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
                if (remoteFile != null && localFile.Equals(remoteFile))
                {
                    syncLog.Info($"-----> Updating remote file: local and remote file node are already the same, nothing to do for {relPath.Relative}");
                    return SyncHandleResult.Success;
                }

                // The generic rsync configuration decides from the absolute local path and both
                // sizes whether delta transfer is worth it; without a remote file there is nothing
                // to diff against, so a full upload follows.
                var rsyncConfig = RSyncConfigurations.Instance.GetConfig(RSyncConfigurationKeys.GenericRsyncConfigurationKey);
                if (remoteFile != null && rsyncConfig.RequiresRsync(localFile.Path.Absolute, localFile.Size, remoteFile.Size))
                {
                    // adapt for Signature
                    long accumulatedProgress = TotalDataSize / 3;
                    // The signature describes the current server copy, and the local delta built
                    // from it holds only what the server lacks.
                    NmdFileSignature fileSignature = RemoteReplica.GetFileSignature(localFile.Path);
                    // Progress moves in thirds: for a size of 900, 300 is reported as processed
                    // after the signature and 600 after the delta.
                    ProcessedDataSize = accumulatedProgress;
                    RemainingDataSize = TotalDataSize - ProcessedDataSize;
                    Progress = 33.33;
                    // Pushes the updated figures to the progress session for this sync id.
                    EtaAndProgressManager.Instance.GetSessionByGuid(SyncId).UpdateHandler(this);
                    var deltaFile = LocalReplica.GetFileDelta(localFile.Path, fileSignature);
                    ProcessedDataSize = accumulatedProgress * 2;
                    RemainingDataSize = TotalDataSize - ProcessedDataSize;
                    Progress = 66.66;
                    EtaAndProgressManager.Instance.GetSessionByGuid(SyncId).UpdateHandler(this);
                    // An empty delta means the remote content already matches, so nothing is sent;
                    // otherwise a second RequiresRsync check weighs the delta against the full
                    // local size to choose between delta and full upload.
                    if (deltaFile.Size == 0)
                    {
                        syncLog.Info($"-----> Update for {CompareEvent.Event.Path} aborted no rsync changes -> return success");
                        return SyncHandleResult.Success;
                    }
                    else if (rsyncConfig.RequiresRsync(localFile.Size, deltaFile))
                    {
                        syncLog.Info($"-----> Updating remote file data {CompareEvent.Event.Path} rsync");
                        // A delta that needs chunking is stored in the shared delta cache under
                        // the relative path, and UpdateFileRsync is called without it; a smaller
                        // delta is passed in directly.
                        if (rsyncConfig.NeedsChunking(deltaFile))
                        {
                            NmdFileDeltaCache.Instance.AddToCache(localFile.Path.Relative, deltaFile);
                            // performing rsync with nmd-file
                            RemoteReplica.UpdateFileRsync(localFile, LocalReplica);
                        }
                        else
                        {
                            RemoteReplica.UpdateFileRsync(localFile, LocalReplica, deltaFile);
                        }
                    }
                    else
                    {
                        syncLog.Info($"-----> Updating remote file data {CompareEvent.Event.Path}");
                        // The monitor brackets the upload of localFile.Size bytes for this sync id
                        // and is disposed when UpdateFile returns or throws.
                        using (var _ = new UploadDataMonitor(SyncId, localFile.Size))
                        {
                            RemoteReplica.UpdateFile(localFile, LocalReplica);
                        }
                    }
                    // Marks the job complete; this happens only on the delta path, not in the
                    // plain-upload branch below.
                    ProcessedDataSize = TotalDataSize;
                    RemainingDataSize = 0;
                }
                else
                {
                    if (localFile == null)
                    {
                        syncLog.Info($"-----> Updating remote file: local file does not exist anymore, nothing to do for {CompareEvent.Event.Path}");
                        return SyncHandleResult.Success;
                    }
                    syncLog.Info($"-----> Updating remote file data {CompareEvent.Event.Path}");
                    using (var _ = new UploadDataMonitor(SyncId, localFile.Size))
                    {
                        RemoteReplica.UpdateFile(localFile, LocalReplica);
                    }
                }
                syncLog.Info($"-----> Updated remote file data {CompareEvent.Event.Path}");

                return SyncHandleResult.Success;
            }
            catch (System.Exception e)
            {
                // The exception is logged and then rethrown with its stack intact, so the caller
                // still sees the failure.
                syncLog.Error($"Local data update failed", e);
                throw;
            }
            finally
            {
                // Runs on every exit, early successes included, to drop any cached delta for the
                // event path.
                NmdFileDeltaCache.Instance.RemoveFromCache(CompareEvent.Event.Path);
            }
        }

        public override string ToString()
        {
            // Prefixes the base description with the handler kind for log output.
            return $"Local File Data Updated => {base.ToString()}";
        }
    }
}
