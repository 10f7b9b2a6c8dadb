/*
 * Applies remote property changes of a directory to the local replica. The remote node comes from
 * the node cache or, on a miss, from the replica; the local node comes only from the replica.
 * Nothing is written when the remote node is gone or equals the local one. Otherwise parents are
 * created and the local node is updated from the remote one.
 */
using System;
using System.Collections.Generic;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using IO;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Remote.Directory
{
    public class PropertiesUpdated : ClientSyncHandler
    {
        private static readonly List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = new TimeSpan(0, 0, 1);

        /// <summary>
        /// Returns the stored average, which starts at one second.
        /// </summary>
        public static TimeSpan GetAvgTime()
        {
            return _AvgCompletionTime;
        }

        public PropertiesUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            var path = LocalReplica.PathFactory.CreateFromRelativePath(CompareEvent.Event.Path);

            IDirectoryNode remoteDir = nodeCache.GetRemoteDirectory(path);
            if (remoteDir == null)
                RemoteReplica.TryGetDirectoryNode(path, out remoteDir);

            IDirectoryNode localDir;
            // The lookup result is not checked, so localDir is null when the directory does not
            // exist locally and goes into the Equals comparison below.
            LocalReplica.TryGetDirectoryNode(path, out localDir);

            if (remoteDir == null)
            {
                syncLog.Info("-----> Updating local directory properties: remote directory does not exist anymore, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }

            if (remoteDir.Equals(localDir))
            {
                syncLog.Info("-----> Updating local directory properties: local and remote directory node are already the same, nothing to do for " + CompareEvent.Event.Path);
                return SyncHandleResult.Success;
            }
            // Parents are created first so the update also works when the local tree lacks them.
            LocalReplica.CreateParentsForNode(remoteDir.Path);
            LocalReplica.UpdateNode(remoteDir);
            syncLog.Info("-----> Updated local directory " + CompareEvent.Event.Path);

            return SyncHandleResult.Success;
        }

        public override string ToString()
        {
            return "Remote Directory Properties Updated => " + base.ToString();
        }
    }
}
