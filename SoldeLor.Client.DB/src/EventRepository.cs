/*
 * Stores the client's Event rows and overrides the shared event repository. Enum values such as
 * status, type, direction and sync type are kept as their member names, so every filter compares
 * strings like SyncStatus.ToSync.ToString(). The Create family normalizes the path first, then
 * looks up an existing row by path and sync type, and either inserts a new ToSync event or
 * rewrites the match. Delete methods copy their matches into a list before RemoveRange, so callers
 * get back the removed rows. Bulk status changes and table wipes go through raw SQL on the Event
 * table.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DB.Data;
using IO.Path;
using Microsoft.Data.Sqlite;
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.Client.DB
{
    public class EventRepository: SoldeLor.DB.Repository.EventRepository
    {
        public EventRepository(IBraberiaContext context) : base(context)
        {
        }

        public override List<SoldeLor.DB.Models.Event> GetEventsByWorkspace(string workspaceName)
        {
            return GetAll().ToList();
        }

        public override int GetNewEventCount(string pWorkspacename, string pLocationId, List<string> pAccountNames, System.DateTime pLastSyncDstamp)
        {
            return 0;
        }

        public override int GetNewEventCountByLocationID(string pWorkspaceName, string pLocationId, List<string> pAccountNames, System.DateTime pLastSyncDstamp)
        {
            return 0;
        }

        public override List<SoldeLor.DB.Models.Event> DeleteByPath(string path)
        {
            // ToList runs the query before RemoveRange, so the returned list still holds the
            // removed events; the path is compared exactly as given, without normalization.
            var events = Find(e => e.Path == path).ToList();
            RemoveRange(events);
            return events;
        }

        /// <summary>
        /// Inserts a ToSync event when none exists for the path and sync type. A stored event that
        /// is Deleted is returned unchanged. Any other match is updated to ToSync, and its high
        /// priority flag is only ever raised here, never cleared.
        /// </summary>
        public override SoldeLor.DB.Models.Event Create(string path, IEventInfo info)
        {
            // SyncStatus, SyncType and the priority flag come from IClientEventInfo, so any other
            // IEventInfo is rejected before anything is read or written.
            if (info is IClientEventInfo == false)
            {
                throw new System.InvalidCastException("IServerEventInfo instead of IClientEventInfo");
            }
            IClientEventInfo clientInfo = info as IClientEventInfo;
            // Normalizing before the lookup means the lookup and the stored Path use the same form
            // of the path.
            path = PathHelper.NormalizeRelativePath(path);
            SoldeLor.DB.Models.Event evnt = GetByPathAndSyncPath(path, clientInfo.SyncType);

            if (evnt == null)
            {
                // The normalized path and the ToSync status are written back onto the caller's
                // info object, because the new Event is built from it.
                info.Path = path;
                clientInfo.SyncStatus = SyncStatus.ToSync;
                evnt = new SoldeLor.DB.Models.Event(clientInfo);
                Add(evnt);
            }
            else if (evnt.GetEventType() != EventType.Deleted)
            {
                // The matched row keeps its ID and Path, and any field not set in this branch
                // stays as it was.
                evnt.SyncStatus = SyncStatus.ToSync.ToString();
                evnt.EventType = clientInfo.EventType.ToString();
                evnt.SyncDirection = clientInfo.SyncDirection.ToString();
                evnt.SyncType = clientInfo.SyncType.ToString();
                if (clientInfo.HighPriority)
                {
                    evnt.IsHighPriority = true;
                }
                Update(evnt);
            }
            return evnt;
        }

        public override SoldeLor.DB.Models.Event CreateIfNotExists(string path, IEventInfo info)
        {
            if (info is IClientEventInfo == false)
            {
                throw new System.InvalidCastException("IServerEventInfo instead of IClientEventInfo");
            }
            IClientEventInfo clientInfo = info as IClientEventInfo;
            path = PathHelper.NormalizeRelativePath(path);
            SoldeLor.DB.Models.Event evnt = GetByPathAndSyncPath(path, clientInfo.SyncType);

            if (evnt == null)
            {
                info.Path = path;
                clientInfo.SyncStatus = SyncStatus.ToSync;
                evnt = new SoldeLor.DB.Models.Event(clientInfo);
                Add(evnt);
                return evnt;
            }
            // A row that already matches on path and sync type is left untouched and reported as
            // null, whereas Create would rewrite it.
            return null;
        }

        public override SoldeLor.DB.Models.Event CreateAndExcludeProvidedEvents(string path, IEventInfo info, Dictionary<string, SoldeLor.DB.Models.Event> excludeEvents)
        {
            path = PathHelper.NormalizeRelativePath(path);
            SoldeLor.DB.Models.Event evnt = null;
            // The map is looked up by the normalized path, and the entry's ID is read again
            // through Get, so the row that gets updated is the stored one. If the entry is null or
            // no row has that ID, the event is inserted as new.
            if (excludeEvents.ContainsKey(path))
            {
                SoldeLor.DB.Models.Event e = excludeEvents[path];

                if (e != null)
                {
                    evnt = Get(e.ID);
                }
            }

            if (evnt == null)
            {
                // No path and sync type lookup happens here, so a path that is missing from
                // excludeEvents is always added as a new row.
                info.Path = path;
                if (info is IClientEventInfo)
                {
                    (info as IClientEventInfo).SyncStatus = SyncStatus.ToSync;
                    evnt = new SoldeLor.DB.Models.Event(info as IClientEventInfo);
                    Add(evnt);
                }
                else
                {
                    throw new System.InvalidCastException("IServerEventInfo instead of IClientEventInfo");
                }
            }
            else if (info is IClientEventInfo)
            {
                IClientEventInfo clientInfo = info as IClientEventInfo;
                // Unlike Create, this branch does not check for a Deleted event type, so a Deleted
                // row is overwritten as well.
                evnt.SyncStatus = SyncStatus.ToSync.ToString();
                evnt.EventType = clientInfo.EventType.ToString();
                evnt.SyncDirection = clientInfo.SyncDirection.ToString();
                evnt.SyncType = clientInfo.SyncType.ToString();
                if (clientInfo.HighPriority)
                {
                    evnt.IsHighPriority = true;
                }
                Update(evnt);
            }
            else if (info is IClientEventInfo == false)
            {
                throw new System.InvalidCastException("IServerEventInfo instead of IClientEventInfo");
            }

            return evnt;
        }

        public override List<SoldeLor.DB.Models.Event> ClearEvent(string path, string rootPath)
        {
            // The cut keeps the last character of rootPath. With rootPath "/ws/" and path
            // "/ws/a/b.txt", Substring(3) gives "/a/b.txt".
            if (!string.IsNullOrEmpty(rootPath) && path.StartsWith(rootPath, System.StringComparison.Ordinal))
            {
                path = path.Substring(rootPath.Length - 1);
            }

            path = PathHelper.NormalizeRelativePath(path);
            // Events that are Synced and not Incomplete stay; all other events under this path are
            // removed and returned.
            List<SoldeLor.DB.Models.Event> deleted = GetAllByPath(path).Where(e => e.GetSyncStatus() != SyncStatus.Synced || e.GetSyncType() == SyncPathType.Incomplete).ToList();
            foreach (SoldeLor.DB.Models.Event e in deleted)
            {
                Remove(e);
            }

            return deleted;
        }

        public override SoldeLor.DB.Models.Event SetEventStatus(string pPath, SyncStatus pStatus)
        {
            SoldeLor.DB.Models.Event evnt = GetByPath(pPath);
            // Null is returned both when no row exists and when the status already equals pStatus,
            // so a non-null result means a change was written. pPath is used without
            // normalization.
            if (evnt != null && evnt.SyncStatus.Equals(pStatus.ToString()) == false)
            {
                evnt.SyncStatus = pStatus.ToString();
                Update(evnt);
                return evnt;
            }

            return null;
        }

        public override List<SoldeLor.DB.Models.Event> SetEventStatusForAll(SyncStatus status)
        {
            // One UPDATE statement sets the status on every row; the rows are then read back
            // through GetAll.
            Context.ExecuteSqlCommand($"UPDATE Event Set SyncStatus = @p0", new SqliteParameter("@p0", status.ToString()));
            return GetAll().ToList();
        }

        public override List<SoldeLor.DB.Models.Event> DeleteByStatus(SyncStatus status)
        {
            var events = Find(e => e.SyncStatus == status.ToString()).ToList();
            RemoveRange(events);
            return events;
        }

        public override List<SoldeLor.DB.Models.Event> DeleteByStatusRecursive(string relativePath, SyncStatus status)
        {
            // The trailing separator limits matches to entries below the folder. "docs" becomes
            // "docs/", which matches "docs/a.txt" but not "docs" itself or "docs2/x".
            if (!relativePath.EndsWith($"{System.IO.Path.DirectorySeparatorChar}"))
            {
                relativePath = relativePath + System.IO.Path.DirectorySeparatorChar;
            }

            var events = Find(e => e.Path.StartsWith(relativePath) && e.SyncStatus == status.ToString()).ToList();
            RemoveRange(events);
            return events;
        }

        public override List<SoldeLor.DB.Models.Event> DeleteBySyncPath(SyncPathType syncPathType)
        {
            // Matches on the stored enum name, so a row is removed only if its SyncType text
            // equals syncPathType.ToString() exactly.
            var events = Find(e => e.SyncType == syncPathType.ToString()).ToList();
            RemoveRange(events);
            return events;
        }

        public override List<SoldeLor.DB.Models.Event> DeleteBySyncPathRecursive(string relativePath)
        {
            string relativePathWithSeparator = relativePath;
            if (!relativePath.EndsWith($"{System.IO.Path.DirectorySeparatorChar}"))
            {
                relativePathWithSeparator = relativePath + System.IO.Path.DirectorySeparatorChar;
            }

            // Matches the folder itself and everything below it. "docs" removes "docs" and
            // "docs/a.txt" but not "docs2".
            var events = Find(e => e.Path.StartsWith(relativePathWithSeparator) || e.Path == relativePath).ToList();
            RemoveRange(events);
            return events;
        }

        public override List<SoldeLor.DB.Models.Event> DeleteBySyncPathRecursive(string relativePath, SyncPathType syncPathType)
        {
            string relativePathWithSeparator = relativePath;
            if (!relativePath.EndsWith($"{System.IO.Path.DirectorySeparatorChar}"))
            {
                relativePathWithSeparator = relativePath + System.IO.Path.DirectorySeparatorChar;
            }

            // && binds tighter than ||, so both alternatives require the sync type. With "docs"
            // and the given type, "docs/a" of another type stays.
            var events = Find(e => e.Path.StartsWith(relativePathWithSeparator) && e.SyncType == syncPathType.ToString() || e.Path == relativePath && e.SyncType == syncPathType.ToString()).ToList();
            RemoveRange(events);
            return events;
        }

        public override List<SoldeLor.DB.Models.Event> DeleteByRecursiveMode(RecursiveMode recursiveMode)
        {
            var events = Find(e => e.RecursiveMode == recursiveMode.ToString()).ToList();
            RemoveRange(events);
            return events;
        }

        public override List<SoldeLor.DB.Models.Event> UpdateRange(List<SoldeLor.DB.Models.Event> events)
        {
            // Each event is updated on its own, and the same list instance is returned.
            foreach (SoldeLor.DB.Models.Event e in events)
            {
                Update(e);
            }

            return events;
        }

        public override List<SoldeLor.DB.Models.Event> GetNewEvents(string pWorkspaceName, string pLocationId, System.DateTime pLastSyncDstamp)
        {
            return GetAll().ToList();
        }

        /// <summary>
        /// Clears every high priority flag and sets every status to ToSync with raw SQL, so tracked
        /// entities are not refreshed.
        /// </summary>
        public override void Reset()
        {
            // The flag is written as bool.FalseString to match the text form that
            // GetByStatusAndDirectionWithPrio compares against.
            Context.ExecuteSqlCommand($"UPDATE Event Set HighPriority = @p0", new SqliteParameter("@p0", bool.FalseString));
            Context.ExecuteSqlCommand($"UPDATE Event Set SyncStatus = @p0", new SqliteParameter("@p0", SyncStatus.ToSync.ToString()));
        }

        public override List<SoldeLor.DB.Models.Event> GetByStatusAndDirection(IEventInfo info)
        {
            List<SoldeLor.DB.Models.Event> events = new List<SoldeLor.DB.Models.Event>();
            // Info that is not client info gets an empty list without any query.
            if (info is IClientEventInfo)
            {
                IClientEventInfo clientInfo = info as IClientEventInfo;
                events = Find(e => e.SyncStatus == clientInfo.SyncStatus.ToString() && e.SyncDirection == clientInfo.SyncDirection.ToString()).ToList();
            }
            return events;
        }

        public override List<SoldeLor.DB.Models.Event> GetByStatusAndDirectionWithPrio(IEventInfo info)
        {
            List<SoldeLor.DB.Models.Event> events = new List<SoldeLor.DB.Models.Event>();
            if (info is IClientEventInfo)
            {
                IClientEventInfo clientInfo = info as IClientEventInfo;
                // The text column HighPriority is compared with "True" or "False" from clientInfo,
                // not with IsHighPriority.
                events = Find(e => e.SyncStatus == clientInfo.SyncStatus.ToString() && e.SyncDirection == clientInfo.SyncDirection.ToString() && e.HighPriority == clientInfo.HighPriority.ToString()).ToList();
            }
            return events;
        }

        /// <summary>
        /// GetAll reads the rows into a list before the DELETE runs, so the removed rows are
        /// returned.
        /// </summary>
        public override List<SoldeLor.DB.Models.Event> ClearEvents()
        {
            var rtn = GetAll();
            Context.ExecuteSqlCommand("DELETE FROM Event");
            return rtn.ToList();
        }

        public override bool Truncate()
        {
            // Runs the same DELETE as ClearEvents without reading the rows first, and returns true
            // whenever the command does not throw.
            Context.ExecuteSqlCommand("DELETE FROM Event");
            return true;
        }

        public override bool LocationCreatedEvents(string pWorkspaceName,  string pLocationID, System.DateTime pFrom)
        {
            throw new System.NotImplementedException();
        }
    }
}
