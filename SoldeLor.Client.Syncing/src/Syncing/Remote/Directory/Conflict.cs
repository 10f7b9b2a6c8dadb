/*
 * Marks a remote directory conflict. Handling is inherited unchanged, and the type only prefixes
 * its text form so log lines name the conflict kind.
 */
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Remote.Directory
{
    public class Conflict : ClientSyncHandler
    {
        public Conflict(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        public override string ToString()
        {
            return "Remote Directory Conflict => " + base.ToString();
        }
    }
}
