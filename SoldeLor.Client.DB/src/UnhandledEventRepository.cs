/*
 * Stores already-built unhandled events through the base `Add`, singly or in batches. It also
 * empties the EventsToHandle table and returns a snapshot of its prior contents.
 */
using System.Collections.Generic;
using System.Linq;
using DB.Data;
using DB.Repository;
using IO.filesystem.Watcher;
using SoldeLor.Client.DB.Repository.Index;

namespace SoldeLor.Client.DB
{
    public class UnhandledEventRepository : Repository<UnhandledEvent>, IUnhandledEventRepository
    {
        public UnhandledEventRepository(IBraberiaContext context) : base(context)
        {
        }


        public UnhandledEvent Create(UnhandledEvent @event)
        {
            Add(@event);
            return @event;
        }
        
        /// <summary>
        /// The returned list holds the same instances passed in, in the same order. An empty input
        /// adds nothing.
        /// </summary>
        public List<UnhandledEvent> Create(List<UnhandledEvent> events)
        {
            var createdEvents = new List<UnhandledEvent>();
            foreach (var entity in events)
            {
                Add(entity);
                createdEvents.Add(entity);
            }

            return createdEvents;
        }

        public List<UnhandledEvent> ClearUnhandledEvents()
        {
            // Read before the DELETE so the result reflects the table before clearing.
            var all = GetAll().ToList();
            Context.ExecuteSqlCommand("DELETE FROM EventsToHandle");
            return all;
        }
    }
}
