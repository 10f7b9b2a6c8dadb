using System.Collections.Generic;
using SoldeLor.DB;

namespace SoldeLor.Event
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// The events stored for one path, at most one per sync type.
    /// </summary>
    public class EventSyncTypeLink
    {
        private readonly Dictionary<SyncPathType, Event> events = new Dictionary<SyncPathType, Event>();

        public EventSyncTypeLink(SyncPathType syncType, Event evnt)
        {
            Add(syncType, evnt);
        }

        /// <summary>
        /// A second event of the same sync type replaces the first.
        /// </summary>
        public void Add(SyncPathType syncType, Event evnt)
        {
            events[syncType] = evnt;
        }

        public bool TryGet(SyncPathType syncType, out Event evnt)
        {
            return events.TryGetValue(syncType, out evnt);
        }

        public bool Remove(SyncPathType syncType)
        {
            return events.Remove(syncType);
        }

        public IEnumerable<Event> Events => events.Values;
    }
}
