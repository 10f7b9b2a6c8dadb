/*
 * Stores IgnoredEvent rows, one per path and sync type as the lookup finds them. Each Create
 * overload works as an upsert: if GetByPathAndSyncPath finds no row it adds a new one, otherwise
 * it copies the new values onto the stored row without touching its ID and calls Update. Paths are
 * matched exactly as passed in, with no normalization.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DB.Data;
using DB.Repository;
using IO.Path;
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.Client.DB
{
    public class IgnoreEventRepository: Repository<IgnoredEvent>, IIgnoreEventRepository
    {
        public IgnoreEventRepository(IBraberiaContext context) : base(context) 
        {
        }

        public IgnoredEvent Create(SoldeLor.DB.Models.Event @event)
        {
            // When the row is inserted it takes the Event's ID through the IgnoredEvent(Event)
            // constructor; a matched row keeps its own ID.
            IgnoredEvent iEvent = GetByPathAndSyncPath(@event.Path, @event.GetSyncType());
            if (iEvent == null)
            {
                IgnoredEvent created = new IgnoredEvent(@event);
                base.Add(created);
                return created;
            }
            else
            {
                new IgnoredEvent(@event).CloneMembersToWithoutID(iEvent);
                Update(iEvent);
                return iEvent;
            }
        }

        public IgnoredEvent Create(IgnoredEvent @event)
        {
            IgnoredEvent iEvent = GetByPathAndSyncPath(@event.Path, @event.GetSyncType());
            if (iEvent == null)
            {

                // The caller's own instance is added and returned.
                base.Add(@event);
                return @event;
            }
            else
            {
                // The caller's object is not stored; its values are copied onto the stored row,
                // and that row is returned.
                @event.CloneMembersToWithoutID(iEvent);
                Update(iEvent);
                return iEvent;
            }
        }

        /// <summary>
        /// This is an iterator, so nothing is looked up or written until the caller enumerates the
        /// result, and only newly added rows are yielded.
        /// </summary>
        public IEnumerable<IgnoredEvent> Create(List<string> paths, IClientEventInfo info)
        {
            foreach (string p in paths)
            {
                IgnoredEvent iEvent = GetByPathAndSyncPath(p, info.SyncType);
                if (iEvent == null)
                {
                    var created = new IgnoredEvent(p, info);
                    base.Add(created);
                    yield return created;
                    
                }
                else
                {
                    // Rows that are updated here are saved but not yielded.
                    iEvent.CloneMembersFrom(p, info);
                    Update(iEvent);
                }
            }
        }

        public IEnumerable<IgnoredEvent> DeleteRecursive(string relativePath)
        {
            string relativePathWithSeparator = relativePath;
            if (!relativePath.EndsWith($"{System.IO.Path.DirectorySeparatorChar}"))
            {
                relativePathWithSeparator = relativePath + System.IO.Path.DirectorySeparatorChar;
            }

            // Matches the path itself and its descendants: "docs" matches "docs" and "docs/a" but
            // not "docs2".
            var events = Find(e => e.Path.StartsWith(relativePathWithSeparator) || e.Path == relativePath).ToList();
            RemoveRange(events);
            return events;
        }

        public IEnumerable<IgnoredEvent> GetByPath(string path)
        {
            return base.Find(e => e.Path == path);
        }

        public IEnumerable<IgnoredEvent> GetByPathKey(string pathKey)
        {
            // PathKey holds the lowercase path when it is built from a string path, so callers
            // must pass the key form.
            return base.Find(e => e.PathKey == pathKey);
        }

        public IgnoredEvent GetByPathAndSyncPath(string path, SyncPathType syncPathType)
        {
            return base.Find(e => e.Path == path && e.SyncType == syncPathType.ToString()).FirstOrDefault();
        }
    }
}
