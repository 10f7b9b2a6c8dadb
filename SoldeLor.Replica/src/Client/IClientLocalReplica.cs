using System;
using System.Collections.Generic;
using DB.Data.Connection;
using IO;
using IO.Path;
using SoldeLor.Archive;
using SoldeLor.Client.Event;
using SoldeLor.DB.Indexing;
using SoldeLor.Event;
using SoldeLor.EventSuply;
using SoldeLor.Indexing;
using SoldeLor.Replica;

namespace SoldeLor.Client.Replica
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// The client's workspace folder with its archive (what was last synced), its index and its
    /// pending events.
    /// </summary>
    public interface IClientLocalReplica : ILocalReplica
    {
        new IClientReplicaChanges ReplicaChanges { get; }

        IClientReplicaEvents ReplicaEvents { get; }

        SoldeLor.Client.Filter.IPathFilter PathFilter { get; }

        IIndexer Indexer { get; }

        IArchive Archive { get; }

        ISqlLiteInfo DbInfo { get; }

        void SetSyncId(IIdentifiable pSyncJob);

        /// <summary>
        /// (allowed, reason): a sync may start only when no other sync of this replica runs.
        /// </summary>
        Tuple<bool, string> SyncRequest();

        List<Event> GetNewEvents();

        List<INodeInfo> GetChildNodes(List<IPath> pPaths);

        IPath GetIPathFromRelativePath(string pRelativePath);

        void InitializeEventSupply(IEventSupplier pEventSupplier);

        /// <summary>
        /// Turns watcher events into replica events; true when any was stored.
        /// </summary>
        bool IndexReplicaEvents(List<IReplicaEvent> pEvents);

        (bool, IndexType) GetPreferredIndexMethod();

        void IndexFullArchive();

        void IndexFullArchiveAsync();

        void ReindexPaths(List<IPath> pPaths);
    }
}
