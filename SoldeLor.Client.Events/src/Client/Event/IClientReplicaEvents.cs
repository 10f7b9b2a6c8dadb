/*
 * Client event store contract that adds two batch Create overloads, one with an exclusion map, and
 * queries for new events.
 */
using System.Collections.Generic;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using SoldeLor.Event;
using SoldeLor.Utils.Loading;

namespace SoldeLor.Client.Event

{
    using Event = SoldeLor.DB.Models.Event;

    public interface IClientReplicaEvents : IReplicaEvents, ILoadable
    {
        List<Event> Create(List<IClientEventInfo> eventInfoList, bool pUpdateIfExists);

        List<Event> Create(IEnumerable<KeyValuePair<string, IClientEventInfo>> eventInfoToCreate,
            Dictionary<string, Event> ignoreEvents);

        /// <summary>
        /// Returns a count of new events without loading them.
        /// </summary>
        int GetNewEventsCount();

        List<Event> GetNewEvents();
    }
}
