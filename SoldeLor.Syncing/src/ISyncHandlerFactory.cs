/*
 * Builds a sync handler for one compare event from a sync job identifier, local and remote
 * replicas, a node cache and a log.
 */
using SoldeLor.DB.Models.Info;
using SoldeLor.Event;
using SoldeLor.Replica;

using Logging;

namespace SoldeLor.Syncing
{
    public interface ISyncHandlerFactory
    {
        ISyncHandler CreateHandler(IIdentifiable pUniqueSyncjobId, ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog syncLog);
    }
}
