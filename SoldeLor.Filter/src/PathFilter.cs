/*
 * Drops entries whose path or key matches an ignore pattern from the base class. The Filter
 * overloads test against userIgnoreRegex and the FilterBySystemIgnores overloads against
 * systemIgnoreRegex, both through the base IsMatch. Each method first checks the pattern's string
 * form and returns the input unfiltered when it is empty. The List overloads remove in place and
 * return the same list. The out overloads work on a copy and collect what they drop, and the
 * IEnumerable overloads filter lazily.
 */
using System.Collections.Generic;
using IO.Filter;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using SoldeLor.Event;

namespace SoldeLor.Filter
{
	using Event = SoldeLor.DB.Models.Event;
	using Node = SoldeLor.DB.Models.Node;

	public class PathFilter : IO.Filter.PathFilter, IPathFilter
	{
		public PathFilter(
			List <string> systemIgnores,
			List <string> userIgnores
		) : base(
				systemIgnores,
				userIgnores
		) 
		{ 
		}
		public List <IReplicaEvent> Filter(
			List <IReplicaEvent> events
		) {
			// An empty pattern string means nothing is filtered, so the caller gets the same list
			// back without any matching.
			if(string.IsNullOrEmpty(userIgnoreRegex.ToString()))
			{
				return events;
			}

			// The two passes remove an event if either its relative or its absolute path matches.
			// For example, a matching relative path removes the event even when the absolute path
			// does not match. A null or empty path part never triggers removal.
			events.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path.Relative)
				&& IsMatch(e.Path.Relative, userIgnoreRegex)
			);
            events.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path.Absolute)
				&& IsMatch(e.Path.Absolute, userIgnoreRegex)
 			);

			return events;
		}

		public List <ICompareEvent> Filter(
			List <ICompareEvent> events
		) {
			if(string.IsNullOrEmpty(userIgnoreRegex.ToString()))
			{
				return events;
			}

			events.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Event.Path)
				&& IsMatch(e.Event.Path, userIgnoreRegex)
			);

			return events;
		}
		
		public List <Event> Filter(
			List <Event> events
		) {
			if(string.IsNullOrEmpty(userIgnoreRegex.ToString()))
			{
				return events;
			}

			events.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path)
				&& IsMatch(e.Path, userIgnoreRegex)
			);

			return events;
		}

		/// <summary>
		/// The caller's list is never modified. Matches are taken out of a copy, and ignoredEvents
		/// is an empty list rather than null when no pattern is set.
		/// </summary>
		public List <Event> Filter(
			List <Event> events,
			out List <Event> ignoredEvents
		) {
			ignoredEvents = new List <Event> ();
			if(string.IsNullOrEmpty(userIgnoreRegex.ToString()))
			{
				return events;
			}

			var filteredEvents = new List <Event> (events);
			foreach(var e in events)
			{
				if(
					!string.IsNullOrEmpty(e.Path)
					&& IsMatch(e.Path, userIgnoreRegex)
				) {
					// Remove deletes one equal item per call, so an event listed twice is removed
					// and recorded once for each occurrence.
					if(filteredEvents.Remove(e)) {
						ignoredEvents.Add(e);
					}
				}
			}

			return filteredEvents;
		}

        public List <Node> Filter(
			List <Node> nodes
		) {
			if(string.IsNullOrEmpty(userIgnoreRegex.ToString()))
			{
				return nodes;
			}

			nodes.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path)
				&& IsMatch(e.Path, userIgnoreRegex)
			);

			return nodes;
        }

        public List <JsonNodeInfo> Filter(
            List <JsonNodeInfo> jsonInfoList
        ) {
            if(string.IsNullOrEmpty(userIgnoreRegex.ToString()))
			{
				return jsonInfoList;
			}

            jsonInfoList.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path)
				&& IsMatch(e.Path, userIgnoreRegex)
			);

			return jsonInfoList;
        }

		/// <summary>
		/// As an iterator, this method does nothing, not even the empty-pattern check, until the
		/// result is enumerated, and each enumeration reads the source again.
		/// </summary>
		public IEnumerable <KeyValuePair <string, IEventInfo>> Filter(
			IEnumerable <KeyValuePair <string, IEventInfo>> eventDescriptions
		) {
			if(string.IsNullOrEmpty(userIgnoreRegex.ToString()))
			{
				foreach(var e in eventDescriptions)
				{
					yield return e;
				}
				yield break;
			}

			// With a pattern set, an entry is yielded only if its key is non-empty and does not
			// match. This means null or empty keys are dropped here, whereas the List overloads
			// keep items with an empty path.
			foreach(var e in eventDescriptions)
			{
				if(
					!string.IsNullOrEmpty(e.Key)
					&& !IsMatch(e.Key, userIgnoreRegex)
				) {
					yield return e;
				}
			}
		}

		public Dictionary <string, IEventInfo> Filter(
			Dictionary <string, IEventInfo> eventDescriptions,
			out Dictionary <string, IEventInfo> ignoredEventDescriptions
		) {
			// A copy is returned even when no pattern is set. Because dictionary keys are unique,
			// each matching key is removed once and is added to ignoredEventDescriptions without a
			// duplicate-key clash.
			var filteredEventDescriptions = new Dictionary<string, IEventInfo> (
					eventDescriptions
			);
			ignoredEventDescriptions = new Dictionary <string, IEventInfo> ();
			if(string.IsNullOrEmpty(userIgnoreRegex.ToString()))
			{
				return filteredEventDescriptions;
			}

			foreach(var e in eventDescriptions)
			{
				if(
					!string.IsNullOrEmpty(e.Key)
					&& IsMatch(e.Key, userIgnoreRegex)
				) {
					if(filteredEventDescriptions.Remove(e.Key)) {
						ignoredEventDescriptions.Add(e.Key, e.Value);
					}
				}
			}

			return filteredEventDescriptions;
		}

		/// <summary>
		/// This uses the same two-pass relative-or-absolute rule as the user-ignore overload,
		/// tested against systemIgnoreRegex.
		/// </summary>
		public List <IReplicaEvent> FilterBySystemIgnores(
			List <IReplicaEvent> events
		) {
			if(string.IsNullOrEmpty(systemIgnoreRegex.ToString()))
			{
				return events;
			}

			events.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path.Relative)
				&& IsMatch(e.Path.Relative, systemIgnoreRegex)
			);
            events.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path.Absolute)
				&& IsMatch(e.Path.Absolute, systemIgnoreRegex)
 			);

			return events;
		}

		public List <ICompareEvent> FilterBySystemIgnores(
			List <ICompareEvent> events
		) {
			if(string.IsNullOrEmpty(systemIgnoreRegex.ToString()))
			{
				return events;
			}

			events.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Event.Path)
				&& IsMatch(e.Event.Path, systemIgnoreRegex)
			);

			return events;
		}
		
		public List <Event> FilterBySystemIgnores(
			List <Event> events
		) {
			if(string.IsNullOrEmpty(systemIgnoreRegex.ToString()))
			{
				return events;
			}

			events.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path)
				&& IsMatch(e.Path, systemIgnoreRegex)
			);

			return events;
		}

        public List <Node> FilterBySystemIgnores(
			List <Node> nodes
		) {
			if(string.IsNullOrEmpty(systemIgnoreRegex.ToString()))
			{
				return nodes;
			}

			nodes.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path)
				&& IsMatch(e.Path, systemIgnoreRegex)
			);

			return nodes;
        }

        public List <JsonNodeInfo> FilterBySystemIgnores(
			List <JsonNodeInfo> jsonInfoList
		) {
			if(string.IsNullOrEmpty(systemIgnoreRegex.ToString()))
			{
				return jsonInfoList;
			}

			jsonInfoList.RemoveAll(e =>
				!string.IsNullOrEmpty(e.Path)
				&& IsMatch(e.Path, systemIgnoreRegex)
			);

			return jsonInfoList;
        }

		/// <summary>
		/// This is lazy like the user-ignore iterator, and it likewise drops null or empty keys
		/// once a system pattern is set.
		/// </summary>
		public IEnumerable <KeyValuePair <string, IEventInfo>> FilterBySystemIgnores(
			IEnumerable <KeyValuePair <string, IEventInfo>> eventDescriptions
		) {
			if(string.IsNullOrEmpty(systemIgnoreRegex.ToString()))
			{
				foreach(var e in eventDescriptions)
				{
					yield return e;
				}
				yield break;
			}

			foreach(var e in eventDescriptions)
			{
				if(
					!string.IsNullOrEmpty(e.Key)
					&& !IsMatch(e.Key, systemIgnoreRegex)
				) {
					yield return e;
				}
			}
		}
	}
}
