/*
 * Handler type for a conflict on a local directory; it adds no handling of its own, so processing
 * comes from ClientSyncHandler and only the label returned by ToString differs.
 */
using IO.Path;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.DB.Models;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using Event = SoldeLor.DB.Models.Event;
using Logging;

namespace SoldeLor.Syncing.Local.Directory
{
    public class Conflict : ClientSyncHandler
    {
        public Conflict(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger) : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        public override string ToString()
        {
            return "Local Directory Conflict => " + base.ToString();
        }
    }
}
