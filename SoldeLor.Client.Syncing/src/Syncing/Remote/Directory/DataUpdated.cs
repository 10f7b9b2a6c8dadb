/*
 * Rejects a remote data change reported for a directory. Directories carry no binary data, so
 * handling such an event is treated as an error.
 */
using System;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Remote.Directory
{
    public class DataUpdated : ClientSyncHandler
    {
        public DataUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            // The error is logged, then the exception propagates to whatever runs Handle, so the
            // event is never reported as success.
            syncLog.Error("Invalid Action; Updating local directory");
            throw new Exception("Invalid Action - A directory does not have binary data");
        }

        public override string ToString()
        {
            return "Remote Directory Data Updated => " + base.ToString();
        }
    }
}
