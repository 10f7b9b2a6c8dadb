/*
 * Contract for the event table of a workspace store. It counts and fetches new events by
 * workspace, location and time, and creates single or batched events. It also covers path and
 * status lookups, bulk status changes, and deletes by path, status, sync path type or recursive
 * mode. The DeleteBy and Clear members return List<Event>, and EventRepository supplies the batch
 * Create overloads and path lookups for implementers.
 */
using System;
using System.Collections.Generic;
using DB.Repository;
using SoldeLor.DB.Models.Info;
using Event = SoldeLor.DB.Models.Event;

namespace SoldeLor.DB.Repository
{
    /// <summary>
    /// Event table of a workspace store.
    /// </summary>
    public interface IEventRepository : IRepository<Event>
    {
        List<Event> GetEventsByWorkspace(string workspaceName);
        int GetNewEventCount(string pWorkspacename, string pLocationId, List<string> pAccountNames, DateTime pLastSyncDstamp);
        int GetNewEventCountByLocationID(string pWorkspaceName, string pLocationId, List<string> pAccountNames, DateTime pLastSyncDstamp);
        List<Event> GetNewEvents(string pWorkspaceName, string pLocationId, DateTime pLastSyncDstamp);
        bool LocationCreatedEvents(string pWorkspaceName, string pLocationID, DateTime pFrom);

        Event Create(string path, IEventInfo info);
        Event CreateIfNotExists(string path, IEventInfo info);
        Event CreateAndExcludeProvidedEvents(string path, IEventInfo info, Dictionary<string, Event> excludeEvents);
        /// <summary>
        /// In the base implementation, each path goes through Create when pUpdateIfExists is true
        /// and through CreateIfNotExists otherwise.
        /// </summary>
        List<Event> Create(List<string> paths, IEventInfo info, bool pUpdateIfExists);
        List<Event> Create(IEnumerable<IEventInfo> infos, bool pUpdateIfExists);

        Event GetByPath(string path);
        List<Event> GetAllByPath(string path);
        Event GetByPathAndSyncPath(string path, SyncPathType syncPathType);
        List<Event> GetByPathAndSyncStatus(string path, SyncStatus syncStatus);
        List<Event> GetByStatusAndDirection(IEventInfo info);
        List<Event> GetByStatusAndDirectionWithPrio(IEventInfo info);

        Event SetEventStatus(string pPath, SyncStatus pStatus);
        List<Event> SetEventStatusForAll(SyncStatus status);
        List<Event> UpdateRange(List<Event> events);
        void Reset();

        List<Event> ClearEvent(string path, string rootPath);
        List<Event> DeleteByPath(string path);
        List<Event> DeleteByStatus(SyncStatus status);
        List<Event> DeleteByStatusRecursive(string relativePath, SyncStatus status);
        List<Event> DeleteBySyncPath(SyncPathType syncPathType);
        List<Event> DeleteBySyncPathRecursive(string relativePath);
        List<Event> DeleteBySyncPathRecursive(string relativePath, SyncPathType syncPathType);
        List<Event> DeleteByRecursiveMode(RecursiveMode recursiveMode);
        List<Event> ClearEvents();
        /// <summary>
        /// Unlike the delete members, Truncate reports only a bool rather than the removed events.
        /// </summary>
        bool Truncate();
    }
}
