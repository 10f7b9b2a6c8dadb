/*
 * Declares the client operations for creating events, one at a time or in batches, from paths,
 * client event infos or replica events. It also declares moves of entries between the event set
 * and the ignore set. Each move can select entries either by path key or by regex pattern.
 */
using IO;
using IO.Path;
using System.Collections.Generic;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using SoldeLor.Event;
using SoldeLor.Events;
using SoldeLor.DB;
using System.Collections;

namespace SoldeLor.Client.Event

{
    using Event = SoldeLor.DB.Models.Event;

    public interface IClientReplicaChanges : IReplicaChanges
    {
        Event CreateEvent(string path, IClientEventInfo info);

        Event CreateEvent(IPath pPath, IClientEventInfo pClientEventInfo, bool pUpdateIfExists);

        Event CreateEvent(IReplicaEvent replicaEvent, EventType eventType, NodeType nodeType);

        List<Event> CreateEvents(List<IClientEventInfo> infoList, bool pUpdateIfExists);

        List<Event> CreateEvents(List<string> path, IClientEventInfo info, bool pUpdateIfExists);

        /// <summary>
        /// Events in excludeEvents are keyed by path key and are left out of the created set.
        /// </summary>
        List<Event> AddEvents(IEnumerable<KeyValuePair<string, IClientEventInfo>> eventDescriptions,
            Dictionary<string, Event> excludeEvents);

        /// <summary>
        /// The four move methods form two opposite pairs. One pair selects by exact path key and
        /// the other by regex pattern.
        /// </summary>
        void MoveFromEventsToIgnores(IEnumerable<string> pathKeys);

        void MoveFromEventsToIgnoresRegex(IEnumerable<string> regexList);

        void MoveFromIgnoresToEvents(IEnumerable<string> pathKeys);

        void MoveFromIgnoresToEventsRegex(IEnumerable<string> regexList);
    }
}
