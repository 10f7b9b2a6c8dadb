/*
 * Handles a data-updated event for a local directory by refusing it. A directory carries no binary
 * data, so Handle logs an error and throws, and never returns a SyncHandleResult.
 */
using System;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.DB.Models;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using Event = SoldeLor.DB.Models.Event;
using Logging;

namespace SoldeLor.Syncing.Local.Directory
{
    public class DataUpdated : ClientSyncHandler
    {
        public DataUpdated(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger) : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            // The error is written to the sync log first, so the log records the rejected event
            // alongside the thrown exception.
            syncLog.Error("Invalid Action; Updating remote directory");
            throw new Exception("Invalid Action - A directory does not have binary data");
        }

        public override string ToString()
        {
            return "Local Directory Data Updated => " + base.ToString();
        }
    }
}
