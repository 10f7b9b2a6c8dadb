/*
 * Brings a file that appeared on the remote replica into the local replica. The constructor sizes
 * the download and sets a first ETA. Handle looks up both nodes through the node cache and then
 * the replicas, and does nothing when the remote file is gone or equals the local one. An
 * existing, differing local file is updated in place for normal events and added over for forced
 * ones, and a missing one is added. CreateLocalEventInLocalDB can record the event as a local file
 * conflict.
 */
using System;
using SoldeLor.Client.Replica;
using SoldeLor.DB;
using SoldeLor.Event;
using IO;
using IO.Path;
using SoldeLor.Replica;
using SoldeLor.Utils;

namespace SoldeLor.Syncing.Remote.File
{
    public class New : ClientDownloadDataHandler
    {
        public ISyncHandler Handler
        {
            get { return this; }
        }

        public New(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base (UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            try
            {
                var path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);

                // Replica nodes found here go into the cache so Handle finds them without another
                // remote lookup; if neither source has the file, TotalDataSize stays zero.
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
                // The first ETA is the size over the first item of the bandwidth usage, rounded
                // up, or 600 seconds without a positive reading: 5,000,000 over 2,000,000 gives
                // 2.5, so 3 seconds.
                long currentBandwidth = SSLTcpLib.ConnectionFactory.GetBandwidthManager().GetBandwidthUsage().Item1;
                if (currentBandwidth > 0)
                    seconds = (int)Math.Ceiling((decimal) TotalDataSize / currentBandwidth);
                ETA = TimeSpan.FromSeconds(seconds);
            }
            catch (Exception)
            {
                // A failure while sizing leaves a ten minute ETA.
                ETA = TimeSpan.FromMinutes(10);
                syncLog.Debug("Getting remote file size failed weight temp size is 0");
            }
        }

        protected override SyncHandleResult Handle()
        {
            IPath path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
            IFileNode localFile = nodeCache.GetLocalFile(path);
            if (localFile == null)
                LocalReplica.TryGetFileNode(path, out localFile);

            IFileNode remoteFile = nodeCache.GetRemoteFile(path);
            if (remoteFile == null)
                RemoteReplica.TryGetFileNode(path, out remoteFile);

            // check if conn our cancel was OOC
            if (remoteFile == null)
            {
                syncLog.Info("-----> Creating local file: remote file does not exist anymore, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            // TotalDataSize is refreshed only when a local file exists; a plain add keeps the size
            // read in the constructor.
            if (localFile != null)
            {
                TotalDataSize = remoteFile.Size;
                // check if these 2 file nodes are the same file/folder (not directory) and is a file is outdated
                if (localFile.Equals(remoteFile))
                {
                    syncLog.Info("-----> Creating local file: local and remote file node are already the same, nothing to do for " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }

                // A normal event with a differing local file does not raise a conflict here; the
                // local copy is replaced through UpdateFile.
                if (!CompareEvent.Force)
                {
                    syncLog.Info("-----> Remote.File.New handler: file already exists locally, updating local file data for " + CompareEvent.Event.Path);
                    LocalReplica.CreateParentsForNode(remoteFile.Path);
                    LocalReplica.UpdateFile(remoteFile, RemoteReplica);
                    syncLog.Info("-----> Updated local file data for " + CompareEvent.Event.Path);
                    return SyncHandleResult.Success;
                }

                // A forced event adds the remote file over the differing local one instead of
                // updating it.
                syncLog.Info("-----> Creating local file " + CompareEvent.Event.Path);
                LocalReplica.CreateParentsForNode(remoteFile.Path);
                LocalReplica.AddFile(remoteFile, RemoteReplica);
                syncLog.Info("-----> Created local file " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            // With no local file, parents are created before the add so the file has a directory
            // to land in.
            syncLog.Info("-----> Creating local file " + CompareEvent.Event.Path);
            LocalReplica.CreateParentsForNode(remoteFile.Path);
            LocalReplica.AddFile(remoteFile, RemoteReplica);
            syncLog.Info("-----> Created local file " + CompareEvent.Event.Path);

            return SyncHandleResult.Success;
        }

        public void CreateLocalEventInLocalDB()
        {
            var dbEvent = CompareEvent.Event;
            // The event keeps its relative path and type, is rooted at the local replica's
            // absolute path, and is saved as a File conflict.
            IReplicaEvent replicaEvent = new ReplicaEvent(LocalReplica.Root.Path.Absolute, dbEvent.Path, EventTypeConverter.Convert(dbEvent.GetEventType()),
                SyncPathType.File, dbEvent.GetNodeType());

            // Notifications are switched off so that writing this event does not itself trigger
            // change handling, then the previous setting is restored, also when CreateEvent
            // throws.
            var notifyBefore = LocalReplica.ReplicaChanges.NotifyEventChanges;
            LocalReplica.ReplicaChanges.NotifyEventChanges = false;
            try
            {
                ClientLocalReplica.ReplicaChanges.CreateEvent(replicaEvent, EventType.Conflict, NodeType.File);
            }
            finally
            {
                LocalReplica.ReplicaChanges.NotifyEventChanges = notifyBefore;
            }
        }

        public override string ToString()
        {
            return "Remote File New => " + base.ToString();
        }
    }
}
