/*
 * Stores, reads, updates and deletes ignored-event rows through the IgnoreEvents repository of a
 * client unit of work built from SQLite connection info. Every operation asks
 * GetPersistentUnitOfWork for a unit of work. While a continuous connection is open, all calls
 * share that one and leave it open; otherwise each call makes its own and disposes it when done.
 * Writes call Complete once, after all of that call's repository changes. Opening, closing and
 * looking up the continuous connection share one lock, and Dispose closes a connection that is
 * still open. Most failures are logged and rethrown wrapped in EventSaveExceptions or
 * EventUpdateExceptions.
 */
using SoldeLor.Client.DB;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using SoldeLor.Event;
using System.Collections.Generic;
using Logging;
using System.Linq;
using SoldeLor.Utilities;
using System;
using DB.Data.Connection;
using DB.UnifOfWork;
using DB.Repository;
using Path = IO.Path.PathHelper;

namespace SoldeLor.ClientEvent
{
    /// <summary>
    ///   <para> The class handles all CRUD operations related to the persistance of events being ignored.</para>
    /// </summary>
    public class IgnoredEvents : IIgnoredEvents, IDisposable
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(IgnoredEvents));
        /// <summary>
        /// Set by OpenContinuousDatabaseConnection and cleared by
        /// CloseContinuousDatabaseConnection. While it is non-null, every method uses it and none
        /// of them disposes it.
        /// </summary>
        protected IClientUnitOfWork continuousDatabaseConnection;
        /// <summary>
        /// Connection settings handed to each new ClientUnitOfWork made by GetUnitOfWork.
        /// </summary>
        private readonly ISqlLiteInfo databaseConnectionInfo;
        /// <summary>
        /// Set by Dispose(bool), so a second Dispose call returns at once and does nothing.
        /// </summary>
        protected bool disposed;
        /// <summary>
        /// Guards reads and writes of continuousDatabaseConnection in the get, open and close
        /// methods.
        /// </summary>
        private readonly object uowLock = new object();
        public IgnoredEvents(ISqlLiteInfo databaseConnectionInfo)
        {
            this.databaseConnectionInfo = databaseConnectionInfo;
        }



        /// <summary>
        /// Makes a fresh unit of work. Derived classes can override it to supply another one, and
        /// the continuous connection is built through it too.
        /// </summary>
        protected virtual IClientUnitOfWork GetUnitOfWork()
        {
            return new ClientUnitOfWork(databaseConnectionInfo);
        }

        /// <summary>
        /// returns the continuous unit of work if present, else return a new one
        /// </summary>
        protected IClientUnitOfWork GetPersistentUnitOfWork()
        {
            // Only the check of the shared field runs under the lock. A new unit of work is built
            // outside it, and the caller owns that new one.
            lock (uowLock)
            {
                if (continuousDatabaseConnection != null)
                {
                    return continuousDatabaseConnection;
                }
            }
            return GetUnitOfWork();
        }
        /// <summary>
        /// Opens a continuous database connection
        /// </summary>
        public bool OpenContinuousDatabaseConnection()
        {
            lock (uowLock)
            {
                // Opening again keeps the continuous unit of work that is already open.
                if (continuousDatabaseConnection == null)
                {
                    continuousDatabaseConnection = GetUnitOfWork();
                }
                return true;
            }
        }

        /// <summary>
        /// Closes and resets the contionus unit of workj
        /// </summary>
        public bool CloseContinuousDatabaseConnection()
        {
            lock (uowLock)
            {
                // When nothing is open, this does nothing and still returns true. After closing,
                // methods go back to a unit of work made per call.
                if (continuousDatabaseConnection != null)
                {
                    continuousDatabaseConnection.Dispose();
                    continuousDatabaseConnection = null;
                }
                return true;
            }

        }
        /// <summary>
        ///   Gets the ignored events from paths.
        /// </summary>
        /// <param name = "paths"> The paths.</param>
        public List<IgnoredEvent> GetFromPaths(List<string> paths)
        {
            // Holds the path being queried so the error message names the item that failed. It
            // stays empty if the failure comes before the loop.
            string path = "";
            try
            {
                var evnts = new List<IgnoredEvent>();
                var uow = GetPersistentUnitOfWork();
                // A using over null is allowed and disposes nothing. So only a unit of work made
                // for this call is disposed, and a shared continuous one stays open; the same
                // pattern recurs in every method below.
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    foreach (var p in paths)
                    {
                        path = p;
                        // Results for each path are appended in input order. A path listed twice
                        // yields its rows twice, and an empty list gives an empty result.
                        evnts.AddRange(uow.IgnoreEvents.GetByPath(p));
                    }
                }

                return evnts;
            }
            catch (Exception ex)
            {
                log.Error("Could not find ignored event for path " + path);
                // Lookup failures are wrapped in EventSaveExceptions, the same type the write
                // methods use.
                throw new EventSaveExceptions("Could not find ignored event for path " + path, ex);
            }
        }
        /// <summary>
        /// Follows the flow of GetFromPaths, but queries each entry through the repository's
        /// GetByPathKey instead of GetByPath.
        /// </summary>
        public List<IgnoredEvent> GetFromPathKeys(List<string> pathKeys)
        {
            string path = "";
            try
            {
                var evnts = new List<IgnoredEvent>();
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    foreach (var p in pathKeys)
                    {
                        // Tracked for the error message, as in GetFromPaths.
                        path = p;
                        evnts.AddRange(uow.IgnoreEvents.GetByPathKey(p));
                    }
                }

                return evnts;
            }
            catch (Exception ex)
            {
                log.Error("Could not find ignored event for path " + path);
                throw new EventSaveExceptions("Could not find ignored event for path " + path, ex);
            }
        }

        /// <summary>
        ///   Adds a list of events. This is mostly used when we wish to updates a range of events.
        /// </summary>
        /// <param name = "events"> The events.</param>
        public bool AddRange(List<IgnoredEvent> events)
        {
            try
            {
                // An empty list returns true at once, without fetching a unit of work.
                if (events.Count == 0)
                {
                    return true;

                }


                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    int results = 0;
                    try
                    {
                        // First tries to add the whole batch and commit it with a single Complete.
                        uow.IgnoreEvents.AddRange(events);
                        results = uow.Complete();
                    }
                    catch
                    {
                        // On failure the batch is split. ChunkList is given half the count as its
                        // size (5 events give 2), and each chunk goes back through AddRange, so a
                        // failing part keeps halving until single events remain.
                        if (events.Count > 1)
                        {
                            foreach (var chunk in events.ChunkList(events.Count / 2))
                            {
                                // Each recursive call fetches its own unit of work and commits its
                                // own chunk. Its return value is not used, so results stays 0 on
                                // this path.
                                AddRange(chunk);
                            }
                        }
                        else
                        {
                            // A single event that could not be added is written through
                            // UpdateRange instead. If that also throws, the exception reaches the
                            // outer catch.
                            uow.IgnoreEvents.UpdateRange(events);
                            results = uow.Complete();
                        }


                    }
                    // When the split path ran, results is still 0, so the method returns true.
                    return results >= 0;

                }


            }
            catch (Exception ex)
            {
                log.Error("Could not add a range of events", ex);
                // A throw from a recursive call arrives here already wrapped, and it is wrapped
                // again.
                throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced", ex);
            }
        }
        /// <summary>
        /// Updatres a range o f dvents
        /// </summary>
        public bool UpdateRange(List<IgnoredEvent> events)
        {
            try
            {
                if (events.Count == 0)
                {
                    return true;

                }

                // Only IDs are matched against stored rows. Incoming events with no stored row are
                // skipped without error.
                var ids = events.Select(e => e.ID).ToList();

                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    var dbEvents = uow.IgnoreEvents.Find(dbEvent => ids.Contains(dbEvent.ID)).ToList();

                    foreach (var updateEvent in dbEvents)
                    {
                        // Values from the incoming event are copied onto the row loaded from the
                        // database, which is then updated. If two incoming events share an ID,
                        // only the first one's values are used.
                        events.First(e => e.ID == updateEvent.ID).CloneMembersTo(updateEvent);
                    }
                    uow.IgnoreEvents.UpdateRange(dbEvents);


                    uow.Complete();
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Could not update a range of events");
                throw new EventSaveExceptions("Failed to update a range of events, these nodes cannot be synced", ex);
            }
        }

        /// <summary>
        /// Removes a range of ignored events
        /// </summary>
        public bool RemoveRange(List<IgnoredEvent> events)
        {
            try
            {
                if (events.Count == 0)
                {
                    return true;

                }

                var ids = events.Select(e => e.ID).ToList();

                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    // Rows are looked up by ID first, so only stored rows are removed; the passed
                    // objects themselves are not handed to the repository.
                    var dbEvents = uow.IgnoreEvents.Find(dbEvent => ids.Contains(dbEvent.ID)).ToList();

                    uow.IgnoreEvents.RemoveRange(dbEvents);


                    uow.Complete();
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Could not remove a range of events");
                throw new EventSaveExceptions("Failed to remove a range of events, these nodes cannot be synced", ex);
            }
        }
        /// <summary>
        /// Create a list if ignored events from a dictionar
        /// </summary>
        public List<IgnoredEvent> Create(Dictionary<string, IClientEventInfo> InfoDict)
        {
            try
            {
                var evnts = new List<IgnoredEvent>();
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    // Dictionary keys are not read; each path comes from the info value itself.
                    foreach (var pair in InfoDict)
                    {

                        var evnt = new IgnoredEvent(pair.Value.Path, pair.Value);
                        var dbEvent = uow.IgnoreEvents.Create(evnt);
                        // A null from the repository's Create is left out of the result. The list
                        // overloads below add whatever Create returns.
                        if (dbEvent != null)
                        {
                            evnts.Add(dbEvent);
                        }

                    }

                    // All created events are committed by one Complete after the loop. An
                    // exception inside the loop skips it and surfaces as EventSaveExceptions.
                    uow.Complete();
                }
                return evnts;
            }
            catch (Exception ex)
            {

                log.Error("Could not add a range of events");
                throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced", ex);
            }
        }
        /// <summary>
        /// Create an ignored event from a dbevent
        /// </summary>
        public IgnoredEvent Create(SoldeLor.DB.Models.Event @event)
        {
            try
            {
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    var evnt = new IgnoredEvent(@event);
                    evnt.ID = Guid.NewGuid().ToString();// generate guid here, because fil event have no ID and all the ignored events need to be unique
                    var dbEvent = uow.IgnoreEvents.Create(evnt);
                    uow.Complete();
                    // Returns the object the repository's Create gave back, after Complete has
                    // run.
                    return dbEvent;
                }
            }
            catch (Exception ex)
            {

                log.Error("Could not add a range of events");
                throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced", ex);
            }
        }
        /// <summary>
        ///  Create a list of Ignored events from a list of dbEvents
        /// </summary>
        public List<IgnoredEvent> Create(List<SoldeLor.DB.Models.Event> events)
        {
            try
            {
                var evnts = new List<IgnoredEvent>();
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    foreach (var @event in events)
                    {

                        var evnt = new IgnoredEvent(@event);
                        evnt.ID = Guid.NewGuid().ToString();// generate guid here, because fil event have no ID and all the ignored events need to be unique
                        var dbEvent = uow.IgnoreEvents.Create(evnt);

                        // Added even if the repository's Create returned null.
                        evnts.Add(dbEvent);

                    }

                    uow.Complete();
                }
                return evnts;
            }
            catch (Exception ex)
            {
                log.Error("Could not add a range of events");
                throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced", ex);
            }
        }
        /// <summary>
        /// Create a list of ignoredevents from a list of paths and one clientevent info
        /// </summary>
        public List<IgnoredEvent> Create(List<string> paths, IClientEventInfo info)
        {
            try
            {
                var evnts = new List<IgnoredEvent>();
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    foreach (var path in paths)
                    {

                        // Every path gets an event built from the same shared info object.
                        var evnt = new IgnoredEvent(path, info);
                        var dbEvent = uow.IgnoreEvents.Create(evnt);

                        evnts.Add(dbEvent);

                    }

                    uow.Complete();
                }
                return evnts;
            }
            catch (Exception ex)
            {

                log.Error("Could not add a range of events");
                throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced", ex);
            }
        }


        /// <summary>
        /// Create a list of ignored events from a list of clientevent info
        /// </summary>
        public List<IgnoredEvent> Create(List<IClientEventInfo> InfoList)
        {
            try
            {
                var evnts = new List<IgnoredEvent>();
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    foreach (var info in InfoList)
                    {

                        // Each info is first wrapped in an Event and then in an IgnoredEvent.
                        // Unlike the Event overloads, no new ID is assigned here.
                        var evnt = new IgnoredEvent(new SoldeLor.DB.Models.Event(info));
                        var dbEvent = uow.IgnoreEvents.Create(evnt);

                        evnts.Add(dbEvent);

                    }

                    uow.Complete();
                }
                return evnts;
            }
            catch (Exception ex)
            {

                log.Error("Could not add a range of events");
                throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced", ex);
            }
        }

        /// <summary>
        /// Clears all ignoredevents
        /// </summary>
        public void Clear()
        {
            try
            {
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    // Removes every ignored-event row through the repository, and Complete then
                    // commits the removal.
                    uow.IgnoreEvents.Clear();


                    uow.Complete();
                }

            }
            catch (Exception ex)
            {

                log.Error("Could not add a range of events");
                throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced", ex);
            }
        }
        /// <summary>
        /// Get all ignoreies by path
        /// </summary>
        public IEnumerable<IgnoredEvent> GetByPath(string relativePath)
        {
            var uow = GetPersistentUnitOfWork();
            using (continuousDatabaseConnection == null ? uow : null)
            {
                try
                {
                    // The repository returns rows already read, so they stay usable after the unit
                    // of work made for this call is disposed.
                    var dbEvents = uow.IgnoreEvents.GetByPath(relativePath);
                    return dbEvents;
                }
                catch (Exception ex)
                {
                    log.Error("Could not delete recursive " + relativePath + ", some event evens might be invalid", ex);
                    throw new EventUpdateExceptions("Could not delete recursive " + relativePath + ", some event evens might be invalid", ex);
                }
            }
        }
        /// <summary>
        /// Deletes through the repository's DeleteRecursive and returns the events it reports,
        /// committing with Complete before returning.
        /// </summary>
        public IEnumerable<IgnoredEvent> DeleteRecursive(string relativePath)
        {
            var uow = GetPersistentUnitOfWork();
            using (continuousDatabaseConnection == null ? uow : null)
            {
                try
                {
                    var dbEvents = uow.IgnoreEvents.DeleteRecursive(relativePath);
                    uow.Complete();
                    return dbEvents;
                }
                catch (Exception ex)
                {
                    log.Error("Could not delete recursive " + relativePath + ", some event evens might be invalid", ex);
                    throw new EventUpdateExceptions("Could not delete recursive " + relativePath + ", some event evens might be invalid", ex);
                }
            }
        }

        /// <summary>
        /// Delets an ignored event by its path
        /// </summary>
        public bool Delete(string relativePath)
        {
            var uow = GetPersistentUnitOfWork();
            using (continuousDatabaseConnection == null ? uow : null)
            {
                try
                {
                    // Every row the repository returns for the path is removed, then all removals
                    // are committed by one Complete. A path with no rows still returns true.
                    var dbEvents = uow.IgnoreEvents.GetByPath(relativePath);
                    foreach (var dbEvent in dbEvents)
                    {
                        uow.IgnoreEvents.Remove(dbEvent);
                    }
                    uow.Complete();
                    return true;
                }
                catch (Exception ex)
                {
                    log.Error("Could not delete recursive " + relativePath + ", some event evens might be invalid", ex);
                    throw new EventUpdateExceptions("Could not delete recursive " + relativePath + ", some event evens might be invalid", ex);
                }
            }
        }

        /// <summary>
        /// Deletes an ignored event
        /// </summary>
        public bool Delete(IgnoredEvent ignoreEvent)
        {
            var uow = GetPersistentUnitOfWork();
            using (continuousDatabaseConnection == null ? uow : null)
            {
                try
                {
                    // Removes the given object directly, without first loading the stored row as
                    // RemoveRange does.
                    uow.IgnoreEvents.Remove(ignoreEvent);
                    uow.Complete();
                    return true;
                }
                catch (Exception ex)
                {
                    log.Error("Could not delete recursive " + ignoreEvent.Path + ", some event evens might be invalid", ex);
                    throw new EventUpdateExceptions("Could not delete recursive " + ignoreEvent.Path + ", some event evens might be invalid", ex);
                }
            }
        }





        /// <summary>
        /// Closes a continuous connection that is still open and sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls stop here, so the continuous connection is closed at most once through
            // this path.
            if (disposed)
            {
                return;
            }

            // Only an explicit Dispose closes the continuous connection. The finalizer passes
            // false, so it only sets the flag.
            if (disposing)
            {
                CloseContinuousDatabaseConnection();
            }
            disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector not to run the finalizer, since cleanup is already done.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///   Gets all ignored events.
        /// </summary>
        /// <returns> A list of all ignored Events </returns>
        public List<IgnoredEvent> GetAll()
        {
            var uow = GetPersistentUnitOfWork();
            using (continuousDatabaseConnection == null ? uow : null)
            {
                // ToList reads every row before a per-call unit of work is disposed. This method
                // has no catch, so repository errors reach the caller unwrapped.
                return uow.IgnoreEvents.GetAll().ToList();
            }
        }

        /// <summary>
        ///   Gets the event and all of its Children associazed with its path as and ignored event.
        /// </summary>
        /// <returns> A list of events that are currently being ignored</returns>
        public List<IgnoredEvent> GetEventAndAllChildren(string relativePath)
        {
            var uow= GetPersistentUnitOfWork();
            using (continuousDatabaseConnection == null ? uow : null)
            {
                // The path is lowercased before it is compared with PathKey.
                relativePath = relativePath.ToLower();
                // The slashed form keeps a sibling such as "docsold" from matching "docs".
                // Descendants must start with "docs" plus the separator, and the folder itself is
                // matched by the equality test.
                var slashedRelativePath = Path.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(relativePath.ToLower());
                try
                {
                    return uow.IgnoreEvents.Find(dbEvent => dbEvent.PathKey.StartsWith(slashedRelativePath) || dbEvent.PathKey == relativePath).ToList();
                }
                catch (Exception ex)
                {
                    log.Error("could not get some event evens might be invalid", ex);
                    throw new EventUpdateExceptions("Failed to Update a range of events, are invalide", ex);
                }
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called. It passes false, so it leaves the unit of work
        /// alone.
        /// </summary>
        ~IgnoredEvents()
        {
            Dispose(false);
        }
    }
}
