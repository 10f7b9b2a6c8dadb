/*
 * Removes path-keyed client events that match ignore patterns held by the base path filter. The
 * Filter overloads use the user pattern, and FilterBySystemIgnores uses the system pattern. Each
 * overload first checks whether that pattern's text is empty and, if so, passes its input through
 * unfiltered. The overloads differ in whether they change the caller's list, work on copies,
 * report dropped entries through an out parameter, or stream lazily.
 */
using System.Collections.Generic;
using IOFilter = IO.Filter.PathFilter;
using BaseFilter = SoldeLor.Filter.PathFilter;
using SoldeLor.DB.Models.Info;
using SoldeLor.Client.DB;

namespace SoldeLor.Client.Filter
{
    public interface IPathFilter:SoldeLor.Filter.IPathFilter,IO.Filter.IPathFilter
    {
        List<IgnoredEvent> Filter(List<IgnoredEvent> events);
        List<IgnoredEvent> Filter(List<IgnoredEvent> events, out List<IgnoredEvent> ignoredEvents);
        IEnumerable<KeyValuePair<string, IClientEventInfo>> Filter(IEnumerable<KeyValuePair<string, IClientEventInfo>> eventDescriptions);
        Dictionary<string, IClientEventInfo> Filter(Dictionary<string, IClientEventInfo> eventDescriptions, out Dictionary<string, IClientEventInfo> ignoredEventDescriptions);
        IEnumerable<KeyValuePair<string, IClientEventInfo>> FilterBySystemIgnores(IEnumerable<KeyValuePair<string, IClientEventInfo>> eventDescriptions);
    }

    public class PathFilter : BaseFilter, IPathFilter
    {
        public PathFilter(List<string> systemIgnores, List<string> userIgnores) : base(systemIgnores, userIgnores) { }
        /// <summary>
        /// Changes the caller's list in place with RemoveAll and returns that same list, keeping
        /// every entry whose Path is null or empty.
        /// </summary>
        public List<IgnoredEvent> Filter(List<IgnoredEvent> events)
        {
            if (string.IsNullOrEmpty(userIgnoreRegex.ToString()))
                return events;

            events.RemoveAll(e => !string.IsNullOrEmpty(e.Path)
                                    && IsMatch(e.Path, userIgnoreRegex));

            return events;
        }

        /// <summary>
        /// Removes matches from a copy, so the input list keeps its entries. When the user pattern
        /// is empty, the original list instance itself is returned.
        /// </summary>
        public List<IgnoredEvent> Filter(List<IgnoredEvent> events, out List<IgnoredEvent> ignoredEvents)
        {
            ignoredEvents = new List<IgnoredEvent>();

            if (string.IsNullOrEmpty(userIgnoreRegex.ToString()))
                return events;

            var result = new List<IgnoredEvent>(events);

            foreach (var @event in events)
            {
                if (!string.IsNullOrEmpty(@event.Path)
                                        && IsMatch(@event.Path, userIgnoreRegex))
                {
                    // Remove deletes the first equal element of the copy, so an event is added to
                    // ignoredEvents only when something was actually taken out.
                    if (result.Remove(@event))
                        ignoredEvents.Add(@event);
                }
            }

            return result;
        }

        /// <summary>
        /// Lazy iterator: the pattern check and matching run only when the result is enumerated.
        /// Unlike the list overloads, entries with a null or empty key are dropped once a user
        /// pattern is set.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IClientEventInfo>> Filter(IEnumerable<KeyValuePair<string, IClientEventInfo>> eventDescriptions)
        {
            if (string.IsNullOrEmpty(userIgnoreRegex.ToString()))
            {
                foreach (var desc in eventDescriptions)
                    yield return desc;
                yield break;
            }

            foreach (var desc in eventDescriptions)
            {
                if (!string.IsNullOrEmpty(desc.Key)
                    && !IsMatch(desc.Key, userIgnoreRegex))
                    yield return desc;
            }
        }

        public Dictionary<string, IClientEventInfo> Filter(Dictionary<string, IClientEventInfo> eventDescriptions, out Dictionary<string, IClientEventInfo> ignoredEventDescriptions)
        {
            // This copy is returned in every case, so callers can change the result without
            // touching the input dictionary.
            var result = new Dictionary<string, IClientEventInfo>(eventDescriptions);
            ignoredEventDescriptions = new Dictionary<string, IClientEventInfo>();

            if (string.IsNullOrEmpty(userIgnoreRegex.ToString()))
                return result;

            foreach (var desc in eventDescriptions)
            {
                if (!string.IsNullOrEmpty(desc.Key)
                    && IsMatch(desc.Key, userIgnoreRegex))
                {
                    // The keys come from a dictionary and are therefore unique, so the Add below
                    // never meets a key that is already present.
                    if (result.Remove(desc.Key))
                        ignoredEventDescriptions.Add(desc.Key, desc.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same lazy streaming and empty-key rule as the enumerable Filter overload, but
        /// tests keys against the system pattern.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IClientEventInfo>> FilterBySystemIgnores(IEnumerable<KeyValuePair<string, IClientEventInfo>> eventDescriptions)
        {
            if (string.IsNullOrEmpty(systemIgnoreRegex.ToString()))
            {
                foreach (var desc in eventDescriptions)
                    yield return desc;
                yield break;
            }

            foreach (var desc in eventDescriptions)
            {
                if (!string.IsNullOrEmpty(desc.Key)
                    && !IsMatch(desc.Key, systemIgnoreRegex))
                    yield return desc;
            }
        }
    }
}
