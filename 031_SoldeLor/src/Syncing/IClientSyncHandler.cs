using Client.Handlers.Connection;
using Client.Problems.Sync;
using Logging;
using Messaging;
using Problems.Sync;
using SoldeLor.Client.Replica;
using SoldeLor.Node;
using SoldeLor.DB.UnitOfWork;
using SoldeLor.Cancellation;
using Problems.Sync.Models;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Adds access to the client's local replica on top of the general sync handler.
    /// </summary>
    public interface IClientSyncHandler : ISyncHandler, IIdentifiable
    {
        IClientLocalReplica ClientLocalReplica { get; }
    }
}
