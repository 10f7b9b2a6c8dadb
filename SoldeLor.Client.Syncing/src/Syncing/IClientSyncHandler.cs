/*
 * Client sync handler contract: a shared sync handler with an identity that also exposes the
 * client's local replica.
 */
using Client.Problems.Sync;
using Logging;
using Messaging;
using Problems.Sync;
using SoldeLor.Client.Replica;
using SoldeLor.DB.UnitOfWork;
using SoldeLor.Cancellation;

namespace SoldeLor.Syncing
{
    public interface IClientSyncHandler : ISyncHandler, IIdentifiable
    {
        IClientLocalReplica ClientLocalReplica { get; }
    }
}
