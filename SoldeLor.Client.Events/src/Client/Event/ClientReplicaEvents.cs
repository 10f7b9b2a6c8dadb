/*
 * Keeps client sync events in a SQLite-backed database with a cache in front of it, on top of the
 * base CachedReplicaEvents. Both Create overloads hold writeLock while they persist through a unit
 * of work, call Complete, copy the new events into eventCache, save the cache and then run
 * Validate. The cache is filled only after the database commit succeeds. The status and direction
 * queries read only the cache and never open a unit of work. Failures while creating are logged
 * and rethrown as EventSaveExceptions.
 */
using DB.Data.Connection;
using IO.Path;
using Logging;
using SoldeLor.Client.DB;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using SoldeLor.DB.UnitOfWork;
using SoldeLor.Event;
using SoldeLor.Utils.Loading;
using System;
using System.Collections.Generic;
using System.Linq;
using DBException = SoldeLor.DB.Exceptions.DBException;

namespace SoldeLor.Client.Event

{
    using Event = SoldeLor.DB.Models.Event;

    public class ClientReplicaEvents : CachedReplicaEvents, IClientReplicaEvents
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(ClientReplicaEvents));
        private readonly ISqlLiteInfo databaseConnectionInfo;

        public ClientReplicaEvents(ISqlLiteInfo databaseConnectionInfo)
        {
            this.databaseConnectionInfo = databaseConnectionInfo;
        }

        public override List<Event> GetEventByStatusAndDirection(IEventInfo info)
        {
            // An info that is not an IClientEventInfo has no sync status or direction, so the
            // method returns an empty list instead of throwing.
            if (info is IClientEventInfo) {
                IClientEventInfo cInfo = info as IClientEventInfo;
                // The cache key is the two enum names joined with no separator, so a ToSync status
                // gives a key that starts with "ToSync" and ends with the direction's name.
                return eventCache.GetAllFromKey(cInfo.SyncStatus.ToString() + cInfo.SyncDirection.ToString(),
                    CachedReplicaEvents.STATUS_AND_DIRECTION_KEYSTORE_NAME).ToList();
            }
            return new List<Event>();
        }
        public override List<Event> GetEventByStatusAndDirectionWithPrio(IEventInfo info)
        {
            if (info is IClientEventInfo) {
                IClientEventInfo cInfo = info as IClientEventInfo;
                // The bool adds "True" or "False" at the end of the key, so high-priority and
                // normal events with the same status and direction fall under different keys.
                return eventCache.GetAllFromKey(cInfo.SyncStatus.ToString() + cInfo.SyncDirection.ToString() + cInfo.HighPriority.ToString(),
                    CachedReplicaEvents.STATUS_AND_DIRECTION_PRIO_KEYSTORE_NAME).ToList();
            }
            return new List<Event>();
        }

        protected override IBaseUnitOfWork GetUnitOfWork()
        {
            // Each call builds a new unit of work on the stored SQLite connection info.
            return new ClientUnitOfWork(databaseConnectionInfo);

        }

        /// <summary>
        /// The base class releases the cache.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public List<Event> Create(List<IClientEventInfo> eventInfoList, bool pUpdateIfExists)
        {
            // The lock covers the whole try, so two writers cannot interleave the commit, the
            // cache update and validation.
            lock (writeLock)
            try {
                IBaseUnitOfWork unitOfWork = GetPersistentUnitOfWork();
                // A using on null is legal in C# and disposes nothing, so the unit of work stays
                // open while a continuous connection exists and is disposed otherwise.
                using (continuousDatabaseConnection == null ? unitOfWork : null) {
                    List<Event> events = unitOfWork.Events.Create(eventInfoList, pUpdateIfExists);
                    unitOfWork.Complete();

                    // If nothing was returned, the cache is not written.
                    if (events.Count > 0) {
                        eventCache.SetRange(events);
                        eventCache.SaveChanges();
                    }

                    Validate(unitOfWork,true);

                    return events;
                }
            } catch (Exception e) {
                log.Error("Could not add a range of events");
                // Any failure in persisting, caching or validating reaches the caller as this
                // exception type.
                throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced");
            }
        }

        public List<Event> Create(IEnumerable<KeyValuePair<string, IClientEventInfo>> eventInfoToCreate,
            Dictionary<string, Event> ignoreEvents)
        {
            IEventInfo infoToCreate = null;
            List<Event> eventsToCreate = new List<Event>();
            lock (writeLock) {
            IBaseUnitOfWork unitOfWork = GetPersistentUnitOfWork();
            using (continuousDatabaseConnection == null ? unitOfWork : null) {
                try {
                    foreach (KeyValuePair<string, IClientEventInfo> keyValuePair in eventInfoToCreate) {
                        string pathKey = keyValuePair.Value.PathKey;
                        IClientEventInfo info = keyValuePair.Value;
                        // An info is skipped only when ignoreEvents holds its path key with the
                        // same sync type. The same path with a different sync type is still
                        // created.
                        if (!ignoreEvents.ContainsKey(pathKey) || info.SyncType != ignoreEvents[pathKey].GetSyncType()) {
                            // Every created event starts as ToSync, whatever status the caller set,
                            // and the caller's info object is changed.
                            info.SyncStatus = SyncStatus.ToSync;
                            Event evnt = new Event(info);
                            eventsToCreate.Add(evnt);
                        }
                    }

                    try {
                        unitOfWork.Events.AddRange(eventsToCreate);
                        unitOfWork.Complete();

                        if (eventsToCreate.Count > 0) {
                            eventCache.SetRange(eventsToCreate);
                            eventCache.SaveChanges();
                        }

                        Validate(unitOfWork,true);
                    } catch (Exception e) {
                        log.Error("Failed to create events [EVENT] should fulll sync");
                        throw;
                    }


                    return eventsToCreate;
                } catch (Exception e) {
                    log.Error("Could not createAndExclude a range of events");
                    string currentEvent = infoToCreate != null ? " current event is " + infoToCreate.ToString() : "";
                    throw new EventSaveExceptions("Failed to createAndExclude a range of events, these nodes cannot be synced " + currentEvent);
                }
            }
            }
        }
    }
}
