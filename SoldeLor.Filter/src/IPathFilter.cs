/*
 * Declares the path-filtering contract that PathFilter implements, extending
 * IO.Filter.IPathFilter. For replica events, compare events, database events, nodes, JSON node
 * infos and keyed event descriptions, there is a Filter overload that applies user ignores and a
 * FilterBySystemIgnores overload that applies system ignores. The two out-parameter overloads also
 * hand back what they dropped, and they have no system-ignore counterparts.
 */
using System.Collections.Generic;
using SoldeLor.Event;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.Filter
{
	using Event = SoldeLor.DB.Models.Event;
	using Node = SoldeLor.DB.Models.Node;

	public interface IPathFilter : IO.Filter.IPathFilter
	{
		List <IReplicaEvent> Filter(
			List <IReplicaEvent> events
		);

		List <ICompareEvent> Filter(
			List <ICompareEvent> events
		);

		List <IReplicaEvent> FilterBySystemIgnores(
			List <IReplicaEvent> events
		);

		List <ICompareEvent> FilterBySystemIgnores(
			List <ICompareEvent> events
		);

		List <Event> Filter(
			List <Event> events
		);

		/// <summary>
		/// The ignored entries come back through the out list, and the input list is left as it
		/// was.
		/// </summary>
		List <Event> Filter(
			List <Event> events,
			out List <Event> ignoredEvents
		);

        List <Node> Filter(
			List <Node> nodes
		);

        List <JsonNodeInfo> Filter(
			List <JsonNodeInfo> jsonInfoList
		);
		
		List <Event> FilterBySystemIgnores(
			List <Event> events
		);

        List <Node> FilterBySystemIgnores(
			List <Node> nodes
		);

        List <JsonNodeInfo> FilterBySystemIgnores(
			List <JsonNodeInfo> jsonInfoList
		);

		/// <summary>
		/// The result is lazy and is filtered while the caller enumerates it.
		/// </summary>
		IEnumerable <KeyValuePair <string, IEventInfo>> Filter(
			IEnumerable <KeyValuePair <string, IEventInfo>> eventDescriptions
		);

		Dictionary <string, IEventInfo> Filter(
			Dictionary <string, IEventInfo> eventDescriptions,
			out Dictionary <string, IEventInfo> ignoredEventDescriptions
		);

		IEnumerable <KeyValuePair <string, IEventInfo>> FilterBySystemIgnores(
			IEnumerable <KeyValuePair <string, IEventInfo>> eventDescriptions
		);
	}
}
