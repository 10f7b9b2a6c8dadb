/*
 * Client-side sync handler base that keeps the local replica under its client interface and
 * reports failures caused by a messaging SyncException as the sync error its response code maps
 * to, deferring every other exception to the base handler.
 */
using Logging;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;

namespace SoldeLor.Syncing
{

    public abstract class ClientSyncHandler : SyncHandler, IClientSyncHandler
    {
        public IClientLocalReplica ClientLocalReplica { get; private set; }
        public ClientSyncHandler(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog logger) : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
            ClientLocalReplica = pLocal;
        }

        /// <summary>
        /// A failure the server answered is reported with the error its response code means.
        /// </summary>
        protected override Problems.Sync.SyncError ToSyncError(System.Exception ex)
        {
            // Unwraps only the first inner exception of an AggregateException, falling back to the
            // exception itself; any other exception type yields null here.
            var syncException = (ex as System.AggregateException)?.InnerException as global::Messaging.SyncException ?? ex as global::Messaging.SyncException;
            return syncException != null ? SoldeLor.Utilities.Converter.ConvertResponseCodeToSyncError(syncException.Code) : base.ToSyncError(ex);
        }
    }
}
