/*
 * Downloads changed file content from the remote replica into the local one. The constructor sizes
 * the transfer and sets a first ETA. Handle loads both file nodes, fills in missing hashes so they
 * compare on equal terms, and stops early when the remote file is gone or both nodes are equal.
 * When the rsync configuration requires it, a signature and delta exchange reports progress in
 * thirds; otherwise the whole file is copied. Failures are logged and rethrown, and the signature
 * cache entry for the event path is removed on every exit.
 */
using System;
using System.Collections.Generic;
using Messaging;
using MelneVel;
using MelneVel.DornevioFile;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using IO;
using IO.Path;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Remote.File
{
    public class DataUpdated : ClientDownloadDataHandler
    {
        public ISyncHandler Handler
        {
            get { return this; }
        }

        private static readonly List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = new TimeSpan(0,0,1); 

        public static TimeSpan GetAvgTime()
        {
            return _AvgCompletionTime;
        }

        public DataUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            try
            {
                var path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);

                // The size comes from the cache when present, and a replica hit is added to the
                // cache so Handle can reuse it. If neither source has the file, TotalDataSize
                // stays zero.
                IFileNode fileNode = this.nodeCache.GetRemoteFile(path);
                if (fileNode != null)
                {
                    TotalDataSize = fileNode.Size;
                }
                else if (RemoteReplica.TryGetFileNode(path, out fileNode))
                {
                    this.nodeCache.AddRemote(fileNode);
                    TotalDataSize = fileNode.Size;
                }

                RemainingDataSize = TotalDataSize;

                // calculate initial ETA
                int seconds = 600;
                // Without a positive bandwidth reading the first ETA is 600 seconds. Otherwise it
                // is the total size divided by the first item of the bandwidth usage, rounded up:
                // 10,000,000 over 3,000,000 is 3.33, so 4 seconds.
                long currentBandwidth = SSLTcpLib.ConnectionFactory.GetBandwidthManager().GetBandwidthUsage().Item1;
                if (currentBandwidth > 0)
                    seconds = (int)Math.Ceiling((decimal) TotalDataSize / currentBandwidth);
                ETA = TimeSpan.FromSeconds(seconds);
            }
            catch (Exception)
            {
                // Any failure while sizing falls back to a ten minute ETA, and the size counters
                // keep whatever was set before the failure.
                ETA = TimeSpan.FromMinutes(10);
                syncLog.Debug("Getting remote file size failed weight temp size is 0");
            }
        }

        protected override SyncHandleResult Handle()
        {
            try
            {
            IPath path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
            IFileNode localFile = this.nodeCache.GetLocalFile(path);
            if (localFile == null)
                LocalReplica.TryGetFileNode(path, out localFile);

            IFileNode remoteFile = this.nodeCache.GetRemoteFile(path);
            if (remoteFile == null)
                RemoteReplica.TryGetFileNode(path, out remoteFile);

            // check if conn our cancel was OOC
            if (remoteFile == null)
            {
                syncLog.Info("-----> Updating local file: remote file does not exist anymore, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            // The size is refreshed from the node found now, which may differ from the one seen at
            // construction.
            TotalDataSize = remoteFile.Size;

            // if these 2 file nodes are the same file/folder (not directory) and is a file is outdated -> it must calculate remote has if that was skipped by replica
            if (localFile != null && remoteFile != null)
            {
                // first check if remote have is null because we need to now if we switch remote and local to switch both or none together
                if (String.IsNullOrEmpty(remoteFile.Hash))
                    remoteFile = RemoteReplica.CalculateFileHash(remoteFile.Path);

                // CASE 2: an element can get hash after beeing processed
                if (!String.IsNullOrEmpty(remoteFile.Hash) && String.IsNullOrEmpty(localFile.Hash))
                    localFile = LocalReplica.CalculateFileHash(localFile.Path);
            }

            // check if nothing is to do
            if (localFile != null && localFile.Equals(remoteFile))
            {
                syncLog.Info("-----> Updating local file: local and remote file node are already the same, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            // The configuration decides from the path and both sizes whether to exchange a
            // signature and a delta; a missing local file takes the full copy path below.
            var rsyncConf = MelneVel.RSyncConfigurations.Instance.GetConfig(RSyncConfigurationKeys.File);
            if (localFile != null && rsyncConf.RequiresRsync(remoteFile.Path.Absolute, remoteFile.Size, localFile.Size))
            {
                // Progress moves in thirds using integer division. With a total of 900, 300 is
                // reported after the signature and 600 after the delta; with 100, it is 33 then
                // 66.
                var sizePart = TotalDataSize/3;

                var sig = LocalReplica.GetFileSignature(localFile.Path);
                ProcessedDataSize = sizePart;
                RemainingDataSize = TotalDataSize - ProcessedDataSize;
                Progress = 33.33;
                // The size counters are plain properties, so the session is refreshed explicitly
                // after each third.
                EtaAndProgressManager.Instance.GetSessionByGuid(SyncId).UpdateHandler(this);

                NmdFileDelta delta;
                if (rsyncConf.NeedsChunking(sig))
                {
                    // rsync will not work on simple files: so we split the task 
                    NmdFileSignatureCache.Instance.AddToCache(localFile.Path.Relative, sig);
                    // When chunking is needed, the signature is not passed with the request: it is
                    // parked in the cache under the relative path, and the delta is requested by
                    // that path alone.
                    delta = RemoteReplica.GetFileDelta(localFile.Path.Relative);
                }
                else
                    delta = RemoteReplica.GetFileDelta(localFile.Path, sig);

                ProcessedDataSize = sizePart*2;
                RemainingDataSize = TotalDataSize - ProcessedDataSize;
                Progress = 66.66;
                EtaAndProgressManager.Instance.GetSessionByGuid(SyncId).UpdateHandler(this);
                // An empty delta is taken as no change, so the local file is left as it is and
                // success is returned.
                if (delta.Size == 0)
                {
                    syncLog.Info("-----> Update for " + CompareEvent.Event.Path + " aborted no rsync changes -> return success");
                    return SyncHandleResult.Success;
                }
                // A second check, on the local size and the delta, chooses between applying the
                // delta and downloading the whole file.
                if (rsyncConf.RequiresRsync(localFile.Size, delta))
                {
                    syncLog.Info("-----> Updating local file data " + CompareEvent.Event.Path + " rsync");
                    LocalReplica.CreateParentsForNode(remoteFile.Path);
                    LocalReplica.UpdateFileRsync(remoteFile, RemoteReplica, delta);
                }
                else
                {
                    syncLog.Info("-----> Updating local file data " + CompareEvent.Event.Path);
                    LocalReplica.CreateParentsForNode(remoteFile.Path);
                    LocalReplica.UpdateFile(remoteFile, RemoteReplica);
                }
                ProcessedDataSize = TotalDataSize;
                RemainingDataSize = 0;
            }
            else
            {
                LocalReplica.CreateParentsForNode(remoteFile.Path);
                // A missing local file is added rather than updated.
                if (localFile == null)
                {
                    syncLog.Info("-----> Local file not found, adding as new " + CompareEvent.Event.Path);
                    LocalReplica.AddFile(remoteFile, RemoteReplica);
                }
                else
                {
                    syncLog.Info("-----> Updating local file data " + CompareEvent.Event.Path);
                    LocalReplica.UpdateFile(remoteFile, RemoteReplica);
                }
            }

            syncLog.Info("-----> Updated local file data " + CompareEvent.Event.Path);
            return SyncHandleResult.Success;
            }
            catch (Exception e)
            {
                // The exception is rethrown unchanged, so the caller still sees the failure.
                syncLog.Error("Remote data update failed", e);
                throw;
            }
            finally
            {
                // This runs on every exit, including the early success returns.
                NmdFileSignatureCache.Instance.RemoveFromCache(CompareEvent.Event.Path);
            }
        }

        public override string ToString()
        {
            return "Remote File Data Updated => " + base.ToString();
        }
    }
}
