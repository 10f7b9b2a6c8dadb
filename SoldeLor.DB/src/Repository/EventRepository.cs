/*
 * Abstract base for event tables. It implements IEventRepository on top of the generic
 * Repository<Event> and leaves creation, status changes and deletes abstract. The batch Create
 * overloads are built on the single-path Create and CreateIfNotExists, and the path lookups on the
 * inherited Find. The lookups compare stored string columns, so enum arguments are turned into
 * their names before querying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB.Data;
using SoldeLor.DB.Models.Info;
using Event = SoldeLor.DB.Models.Event;

namespace SoldeLor.DB.Repository
{
    /// <summary>
    /// Event table logic shared by the stores; the lookups are here, while creating, changing and
    /// deleting is left to each store (client or server).
    /// </summary>
    public abstract class EventRepository : global::DB.Repository.Repository<Event>, IEventRepository
    {
        /// <summary>
        /// The context goes straight to the generic repository, which the Find queries below run
        /// against.
        /// </summary>
        protected EventRepository(IBraberiaContext context) : base(context)
        {
        }

        public abstract List<Event> GetEventsByWorkspace(string workspaceName);
        public abstract int GetNewEventCount(string pWorkspacename, string pLocationId, List<string> pAccountNames, DateTime pLastSyncDstamp);
        public abstract int GetNewEventCountByLocationID(string pWorkspaceName, string pLocationId, List<string> pAccountNames, DateTime pLastSyncDstamp);
        public abstract List<Event> GetNewEvents(string pWorkspaceName, string pLocationId, DateTime pLastSyncDstamp);
        public abstract bool LocationCreatedEvents(string pWorkspaceName, string pLocationID, DateTime pFrom);
        public abstract Event Create(string path, IEventInfo info);
        public abstract Event CreateIfNotExists(string path, IEventInfo info);
        public abstract Event CreateAndExcludeProvidedEvents(string path, IEventInfo info, Dictionary<string, Event> excludeEvents);
        public abstract List<Event> GetByStatusAndDirection(IEventInfo info);
        public abstract List<Event> GetByStatusAndDirectionWithPrio(IEventInfo info);
        public abstract Event SetEventStatus(string pPath, SyncStatus pStatus);
        public abstract List<Event> SetEventStatusForAll(SyncStatus status);
        public abstract List<Event> UpdateRange(List<Event> events);
        public abstract void Reset();
        public abstract List<Event> ClearEvent(string path, string rootPath);
        public abstract List<Event> DeleteByPath(string path);
        public abstract List<Event> DeleteByStatus(SyncStatus status);
        public abstract List<Event> DeleteByStatusRecursive(string relativePath, SyncStatus status);
        public abstract List<Event> DeleteBySyncPath(SyncPathType syncPathType);
        public abstract List<Event> DeleteBySyncPathRecursive(string relativePath);
        public abstract List<Event> DeleteBySyncPathRecursive(string relativePath, SyncPathType syncPathType);
        public abstract List<Event> DeleteByRecursiveMode(RecursiveMode recursiveMode);
        public abstract List<Event> ClearEvents();
        public abstract bool Truncate();

        /// <summary>
        /// One event per path from the same description; with pUpdateIfExists an existing event
        /// of the path is refreshed, otherwise it is left alone and not returned.
        /// </summary>
        public virtual List<Event> Create(List<string> paths, IEventInfo info, bool pUpdateIfExists)
        {
            List<Event> events = new List<Event>();
            foreach (string path in paths)
            {
                // pUpdateIfExists picks Create, otherwise CreateIfNotExists. Any null result is
                // skipped, so three paths of which one yields null give a list of two events.
                Event e = pUpdateIfExists ? Create(path, info) : CreateIfNotExists(path, info);
                if (e != null) events.Add(e);
            }
            return events;
        }

        public virtual List<Event> Create(IEnumerable<IEventInfo> infos, bool pUpdateIfExists)
        {
            List<Event> events = new List<Event>();
            foreach (IEventInfo info in infos)
            {
                // Works as the overload above, except that each info supplies its own path, so one
                // batch can mix event types and paths.
                Event e = pUpdateIfExists ? Create(info.Path, info) : CreateIfNotExists(info.Path, info);
                if (e != null) events.Add(e);
            }
            return events;
        }

        public virtual Event GetByPath(string path)
        {
            // Matches on the Path column rather than PathKey. When several events share the path,
            // only the first one Find yields is returned; GetAllByPath returns them all.
            return Find(e => e.Path == path).FirstOrDefault();
        }

        public virtual List<Event> GetAllByPath(string path)
        {
            return Find(e => e.Path == path).ToList();
        }

        public virtual Event GetByPathAndSyncPath(string path, SyncPathType syncPathType)
        {
            // The enum is turned into its name in a local before the query, so the comparison is
            // against the stored text; SyncPathType.Remote becomes "Remote".
            string syncType = syncPathType.ToString();
            return Find(e => e.Path == path && e.SyncType == syncType).FirstOrDefault();
        }

        public virtual List<Event> GetByPathAndSyncStatus(string path, SyncStatus syncStatus)
        {
            string status = syncStatus.ToString();
            // Returns every event of the path in that status, or an empty list when none match.
            return Find(e => e.Path == path && e.SyncStatus == status).ToList();
        }
    }
}
