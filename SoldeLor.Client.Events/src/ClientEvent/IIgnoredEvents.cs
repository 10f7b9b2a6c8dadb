/*
 * Contract for the store of ignored events, which can be built from events, infos, paths or
 * dictionaries. It offers lookups by path, path key or subtree and deletes that can be recursive.
 */
using SoldeLor.Client.DB;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using System;
using System.Collections.Generic;

namespace SoldeLor.ClientEvent
{
    using Event = SoldeLor.DB.Models.Event;

    public interface IIgnoredEvents : IDisposable
    {
        IgnoredEvent Create(Event evnt);
        List<IgnoredEvent> Create(List<IClientEventInfo> InfoList);
        List<IgnoredEvent> Create(Dictionary<string, IClientEventInfo> InfoDict);
        List<IgnoredEvent> Create(List<string> paths, IClientEventInfo info);
        List<IgnoredEvent> Create(List<Event> events);
        void Clear();
        List<IgnoredEvent> GetAll();
        List<IgnoredEvent> GetFromPaths(List<string> paths);
        List<IgnoredEvent> GetFromPathKeys(List<string> pathKeys);
        List<IgnoredEvent> GetEventAndAllChildren(string relativePath);
        IEnumerable<IgnoredEvent> GetByPath(string relativePath);
        /// <summary>
        /// Returns the entries that the recursive delete removed, not just a success flag.
        /// </summary>
        IEnumerable<IgnoredEvent> DeleteRecursive(string relativePath);
        bool AddRange(List<IgnoredEvent> events);
        bool UpdateRange(List<IgnoredEvent> events);
        bool RemoveRange(List<IgnoredEvent> events);
        bool Delete(string relativePath);
        bool Delete(IgnoredEvent ignoreEvent);
    }
}
