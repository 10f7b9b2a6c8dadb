/*
 * Creates on the remote replica a file that appeared locally. As in the data-update handler, the
 * constructor sizes the job from the cached or freshly read local node and derives an ETA from the
 * highest upload rate. Handle does nothing when the local file is gone or when the cached remote
 * node already matches. A remote file that exists but differs is overwritten with UpdateFile
 * unless the event is forced, in which case AddFile is used. CreateRemoteEventInLocalDB writes a
 * New event to the replica-changes store while change notifications are switched off.
 */
using Logging;
using SSLTcpLib;
using SoldeLor.Client.Replica;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.Event;
using SoldeLor.Replica;
using SoldeLor.Syncing.Local;
using SoldeLor.Syncing.Local.File;
using IO;
using IO.Path;

namespace SoldeLor.Syncing.Local.File
{
    public class New : ClientUploadDataHandler
    {
        public ISyncHandler Handler => this;

        public New(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal,
                    IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            // Metrics Initialisation

            // Base parameters that need to be accessible as soon as the handler is created (for the metrics)
            try
            {
                var relPath = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                // Cache first, then the replica on a miss, caching the node it finds; if neither
                // has the file, TotalDataSize is left as it was.
                IO.IFileNode localnode = nodeCache.GetLocalFile(relPath);
                if (localnode != null)
                {
                    TotalDataSize = localnode.Size;
                }
                else
                {
                    var path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
                    if (LocalReplica.TryGetFileNode(path, out var fileNode))
                    {
                        nodeCache.AddLocal(fileNode);
                        TotalDataSize = fileNode.Size;
                    }
                }
                RemainingDataSize = TotalDataSize;

                // raw calculation of the eta by using the estimated bandwith usage
                int seconds = 600;
                // The middle tuple element is the highest upload rate; a size of 1000 at a rate of
                // 300 gives Ceiling(3.33) = 4 seconds, and with no rate the ETA stays at 600
                // seconds.
                var (_, highestUpload, _) = ConnectionFactory.GetBandwidthManager().GetBandwidthUsage();
                if (highestUpload > 0)
                {
                    seconds = (int)System.Math.Ceiling(TotalDataSize / (decimal)highestUpload);
                }
                ETA = System.TimeSpan.FromSeconds(seconds);
            }
            catch (System.Exception e)
            {
                // Any failure leaves a ten-minute ETA and is logged only at debug level.
                ETA = System.TimeSpan.FromMinutes(10);
                syncLog.Debug("Getting remote file size failed weight temp size is 0");
            }
        }

        protected override SyncHandleResult Handle()
        {
            var relPath = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);
            IO.IFileNode localfile = nodeCache.GetLocalFile(relPath);
            if (localfile == null)
            {
                LocalReplica.TryGetFileNode(relPath, out localfile);
            }
            // Only the cache is consulted for the remote node; the remote replica is not queried,
            // so a cache miss leads straight to AddFile.
            IO.IFileNode remotefile = nodeCache.GetRemoteFile(relPath);
            // A local file removed before the handler ran is treated as success.
            if (localfile == null)
            {
                syncLog.Info($"-----> Creating remote file: local file does not exist anymore, nothing to do for {CompareEvent.Event.Path}");
                return SyncHandleResult.Success;
            }

            if (remotefile != null)
            {
                TotalDataSize = localfile.Size;
                if (localfile.Equals(remotefile))
                {
                    syncLog.Info($"-----> Creating remote file: local and remote file node are already the same, nothing to do for {CompareEvent.Event.Path}");
                    return SyncHandleResult.Success;
                }
                // Without Force, an existing remote file is updated in place without an
                // UploadDataMonitor; with Force, AddFile is called even though the remote node
                // exists.
                if (!CompareEvent.Force)
                {
                    syncLog.Info($"-----> Local.File.New handler: file already exists remote, updating remote file data for {CompareEvent.Event.Path}");
                    RemoteReplica.UpdateFile(localfile, LocalReplica);
                    syncLog.Info($"-----> Updated remote file data for {CompareEvent.Event.Path}");
                    return SyncHandleResult.Success;
                }
                syncLog.Info($"-----> Creating remote file {CompareEvent.Event.Path}");
                using (var _ = new UploadDataMonitor(SyncId, localfile.Size))
                {
                    RemoteReplica.AddFile(localfile, LocalReplica);
                }
                syncLog.Info($"-----> Created remote file {CompareEvent.Event.Path}");
                return SyncHandleResult.Success;
            }

            syncLog.Info($"-----> Creating remote file {CompareEvent.Event.Path}");

            if (localfile == null)
            {
                syncLog.Info($"-----> Creating remote file: local file does not exist anymore, nothing to do for {CompareEvent.Event.Path}");
                return SyncHandleResult.Success;
            }
            // The monitor brackets the upload of localFile.Size bytes and is disposed when AddFile
            // returns or throws.
            using (var _ = new UploadDataMonitor(SyncId, localfile.Size))
            {
                RemoteReplica.AddFile(localfile, LocalReplica);
            }
            syncLog.Info($"-----> Created remote file {CompareEvent.Event.Path}");
            return SyncHandleResult.Success;
        }

        /// <summary>
        /// Builds a ReplicaEvent for the stored event, marked as SyncPathType.Remote and rooted at
        /// the local replica's absolute root path, with its type converted through
        /// EventTypeConverter.
        /// </summary>
        public void CreateRemoteEventInLocalDB()
        {
            SoldeLor.DB.Models.Event dbEvent = CompareEvent.Event;
            IReplicaEvent replicaEvent = new ReplicaEvent(LocalReplica.Root.Path.Absolute, dbEvent.Path,
                EventTypeConverter.Convert(dbEvent.GetEventType()), SyncPathType.Remote, dbEvent.GetNodeType());
            bool notifyEventChanges = LocalReplica.ReplicaChanges.NotifyEventChanges;
            // Notifications are switched off around CreateEvent and the previous setting is put
            // back afterwards, also when CreateEvent throws.
            LocalReplica.ReplicaChanges.NotifyEventChanges = false;
            try
            {
                // The event type and node type are passed here as EventType.New and NodeType.File,
                // not taken from the stored event.
                ClientLocalReplica.ReplicaChanges.CreateEvent(replicaEvent, SoldeLor.DB.EventType.New, IO.NodeType.File);
            }
            finally
            {
                LocalReplica.ReplicaChanges.NotifyEventChanges = notifyEventChanges;
            }
        }

        public override string ToString()
        {
            return $"Local File New => {base.ToString()}";
        }
    }
}
