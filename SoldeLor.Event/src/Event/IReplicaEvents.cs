/*
 * Declares the event store of one replica. It covers creating events from event info, updating and
 * deleting them, and querying them by path, path key, status, sync type or recursive mode. It also
 * opens and closes a continuous database connection. ReplicaChanges holds an instance of it,
 * drives writes through the range methods and the Delete overloads, and announces what they
 * return.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using IO.Path;
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.Event
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// Event store of a replica: writes go to its database and its cache, reads come from the
    /// cache.
    /// </summary>
    public interface IReplicaEvents : IDisposable
    {
        /// <summary>
        /// Paired with CloseContinuousDatabaseConnection, and both report their outcome as a bool.
        /// </summary>
        bool OpenContinuousDatabaseConnection();
        bool CloseContinuousDatabaseConnection();

        Event Create(IEventInfo eventInfo);
        Event Create(string path, IEventInfo eventInfo);
        Event Create(IPath pPath, IEventInfo pEventInfo, bool pUpdateIfExists);
        List<Event> Create(List<string> paths, IEventInfo eventInfo, bool pUpdateIfExists);
        List<Event> Create(List<IEventInfo> eventInfoList, bool pUpdateIfExists);
        /// <summary>
        /// Takes the event info to create, keyed by path, and a dictionary of events to ignore,
        /// also keyed by path.
        /// </summary>
        List<Event> Create(IEnumerable<KeyValuePair<string, IEventInfo>> eventInfoToCreate, Dictionary<string, Event> ignoreEvents);

        bool Update(Event evnt);
        bool UpdateStatus(string relativePath, SyncStatus status);
        bool UpdateStatusForAll(SyncStatus status);
        /// <summary>
        /// CreateEventsBundled calls RemoveRange, then UpdateRange, then AddRange, in that order,
        /// and ignores their bool results.
        /// </summary>
        bool AddRange(List<Event> events);
        bool UpdateRange(List<Event> events);
        bool RemoveRange(List<Event> events);
        bool RevertLocalChanges(string pRelativePath);
        bool NormalizeExistingPathEvents(Event pEvent);
        void Reset();
        bool Clear();

        /// <summary>
        /// Delete overloads return the removed events, and the overload for one path and sync type
        /// returns a single Event. ReplicaChanges passes these lists to its delete notifications.
        /// </summary>
        List<Event> Delete(string relativePath);
        List<Event> Delete(Event evnt);
        List<Event> Delete(SyncStatus status);
        List<Event> Delete(SyncPathType syncPathType);
        List<Event> Delete(RecursiveMode recursiveMode);
        Event Delete(string relativePath, SyncPathType syncPath);
        List<Event> Delete(string pRelativePath, SyncStatus pSyncStatus);
        List<Event> DeleteRecursive(string relativePath);
        /// <summary>
        /// This is the call behind ReplicaChanges.DeleteEventsRecursiveBySyncType.
        /// </summary>
        List<Event> DeleteRecursive(string relativePath, SyncPathType syncPathType);

        List<Event> GetEventByStatusAndDirection(IEventInfo info);
        List<Event> GetEventByStatusAndDirectionWithPrio(IEventInfo info);
        List<Event> GetNotSyncingEvents(List<string> relativePaths);
        List<Event> GetEventAndAllChildren(string relativePath);
        Event GetByPath(string relativePath);
        /// <summary>
        /// CreateEventsBundled calls this once per distinct path of a batch. It groups the result
        /// by sync type, where a later event of the same type replaces an earlier one.
        /// </summary>
        List<Event> GetAllByPath(string relativePath);
        List<Event> GetAllByPathKey(string pathKey);
        List<Event> GetAllByPaths(List<string> paths);
        List<Event> GetAllByPathKeys(List<string> pathKeys);
        List<Event> GetAll();
        int Count();
        /// <summary>
        /// Takes an expression tree rather than a plain delegate.
        /// </summary>
        int Count(Expression<Func<Event, bool>> predicate);
    }
}
