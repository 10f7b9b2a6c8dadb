/*
 * Persists raw filesystem watcher events by wrapping each one in an `UnhandledFileSystemEvent`
 * entity and passing it to the base `Add`, singly or as a batch. It also empties the
 * FileSystemEventsToHandle table and returns what that table held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB.Data;
using DB.Repository;
using IO.filesystem.Watcher;

namespace SoldeLor.Client.DB.Repository.Index
{
    public class UnhandledFileSystemEventRepository : Repository<UnhandledFileSystemEvent>, IUnhandledFileSystemEventRepository
    {
        public UnhandledFileSystemEventRepository(IBraberiaContext context) : base(context)
        {
        }
        
        
        public UnhandledFileSystemEvent Create(IFilesystemEvent fsEvent)
        {
            var entity = new UnhandledFileSystemEvent(fsEvent);
            Add(entity);
            return entity;
        }
            
        /// <summary>
        /// Each wrapper is added and collected in input order. An empty input adds nothing and
        /// returns an empty list.
        /// </summary>
        public List<UnhandledFileSystemEvent> Create(List<IFilesystemEvent> fsEvents)
        {
            var ufsEvents = new List<UnhandledFileSystemEvent>();
            foreach (var fsEvent in fsEvents)
            {
                var ufsEvent = new UnhandledFileSystemEvent(fsEvent);
                Add(ufsEvent);
                ufsEvents.Add(ufsEvent);
            }

            return ufsEvents;
        }

        public List<UnhandledFileSystemEvent> ClearUnhandledFileSystemEvents()
        {
            // The snapshot is taken before the DELETE, so the returned list reflects the table
            // just before clearing.
            var all = GetAll().ToList();
            Context.ExecuteSqlCommand("DELETE FROM FileSystemEventsToHandle");
            return all;
        }
    }
}
