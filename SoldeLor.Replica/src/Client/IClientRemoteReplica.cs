using System;
using System.Collections.Generic;
using IO;
using IO.Path;
using SoldeLor.Replica;

namespace SoldeLor.Client.Replica
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// The workspace on the sync server, reached over the persistent connection.
    /// </summary>
    public interface IClientRemoteReplica : IRemoteReplica
    {
        Tuple<bool, string> SyncRequest();

        Tuple<bool, string> FullSyncRequired();

        List<Event> GetNewEvents();

        /// <summary>
        /// Tells the server the events last received are stored, so it does not send them again.
        /// </summary>
        void SetGetEventsConfirmation();

        List<INodeInfo> GetChildNodes(List<IPath> pPaths);
    }
}
