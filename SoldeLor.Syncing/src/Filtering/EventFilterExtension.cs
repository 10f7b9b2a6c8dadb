/*
 * Contract for filters that split compare events into the events kept and the events recorded as
 * causes of filtering.
 */
using SoldeLor.Event;
using System.Collections.Generic;

namespace SoldeLor.Syncing.Filtering
{
    public struct EventFilterResult
    {
        public List<ICompareEvent> RemainingEvents;
        public List<ICompareEvent> FilterCauses;
    }

    public interface IEventFilter
    {
        EventFilterResult Filter(IEnumerable<ICompareEvent> events);
    }
}
