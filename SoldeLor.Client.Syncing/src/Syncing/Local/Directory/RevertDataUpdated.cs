/*
 * Handles a revert of a data update on a local directory by rejecting it, since a directory has no
 * binary data to revert. Handle logs an error and throws instead of returning a result.
 */
using System;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using Logging;

namespace SoldeLor.Syncing.Local.Directory
{
    public class RevertDataUpdated : ClientSyncHandler
    {
        public RevertDataUpdated(SoldeLor.IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger) : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        protected override SyncHandleResult Handle()
        {
            syncLog.Error("Invalid Action; Revert data upda update local directory");
            // A plain Exception is thrown, so callers cannot tell this case apart by type from
            // other failures.
            throw new Exception("Invalid Action - A directory does not have binary data");
        }

        public override string ToString()
        {
            return "Local Directory Revert Data Updated => " + base.ToString();
        }
    }
}
