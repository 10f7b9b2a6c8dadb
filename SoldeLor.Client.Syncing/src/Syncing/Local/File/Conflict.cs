/*
 * Marks a local file conflict. It adds no handling of its own, so the inherited behaviour applies,
 * and only prefixes its text form so logs show the conflict kind.
 */
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Local.File
{
    public class Conflict : ClientSyncHandler
    {
        public Conflict(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        public override string ToString()
        {
            return "Local File Conflict => " + base.ToString();
        }
    }
}
