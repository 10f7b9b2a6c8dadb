/*
 * Keeps an in-memory, multiply indexed cache of the stored sync events in step with the database
 * reached through a unit of work. Every write takes writeLock and gets either the shared
 * continuous connection or a fresh unit of work that it disposes itself. It then changes the
 * database, calls Complete and mirrors the change into the cache, in many methods only when
 * Complete reports affected rows. Most writes finish by calling Validate, which compares row
 * counts, drops rows that duplicate Path plus SyncType and reloads the cache through Load when
 * needed. Reads never touch the database, and subclasses supply the unit-of-work factory and the
 * status-and-direction lookups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DB;
using IO.Path;
using Logging;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using SoldeLor.DB.UnitOfWork;
using SoldeLor.Event;
using SoldeLor.Utilities;
using SoldeLor.Utils.Loading;
using Models = SoldeLor.DB.Models;

namespace SoldeLor.Client.Event
{
    /// <summary>
    /// Base for event stores whose reads are answered from the cache; a concrete subclass has to
    /// provide GetUnitOfWork and the two status-and-direction queries.
    /// </summary>
    public abstract class CachedReplicaEvents : IReplicaEvents, IDisposable, ILoadable
    {
        //keystore names
        protected static readonly string PATH_KEYSTORE_NAME = "Path";
        /// <summary>
        /// Each name below identifies a secondary index built in SetupCache, and the matching
        /// lookups pass the same name back to the cache.
        /// </summary>
        protected static readonly string PARENT_KEYSTORE_NAME = "Parent";
        protected static readonly string PATH_KEY_KEYSTORE_NAME = "PathKey";
        protected static readonly string WORKSPACE_KEYSTORE_NAME = "Workspace";
        protected static readonly string SYNCSTATUS_KEYSTORE_NAME = "Syncstatus";
        protected static readonly string SYNCPATHTYPE_KEYSTORE_NAME = "SyncPathType";
        /// <summary>
        /// Index whose key is the text "True" or "False", telling whether the event's status is
        /// anything other than Syncing.
        /// </summary>
        protected static readonly string NOT_SYNCING_KEYSTORE_NAME = "NotSyncing";
        protected static readonly string RECURSIVE_MODE_KEYSTORE_NAME = "RecursiveMode";
        /// <summary>
        /// Index keyed by the path followed directly by the sync type; DeleteRecursive(string,
        /// SyncPathType) builds the same text to remove entries.
        /// </summary>
        protected static readonly string PATH_AND_SYNCTYPE_KEYSTORE_NAME = "PathAndSyncType";
        /// <summary>
        /// Index keyed by the path followed directly by the sync status, for example "a.txtToSync";
        /// Delete(string, SyncStatus) builds the same text.
        /// </summary>
        protected static readonly string PATH_AND_SYNCSTATUS_KEYSTORE_NAME = "PathAndSyncStatusType";
        /// <summary>
        /// Index keyed by the path followed by "True" or "False" for not-syncing;
        /// GetNotSyncingEvents looks it up with "True".
        /// </summary>
        protected static readonly string PATH_AND_NOT_SYNCING_KEYSTORE_NAME = "PathAndNotSyncing";
        /// <summary>
        /// Index keyed by status followed by direction, with the high-priority flag appended in the
        /// prio variant; the names are protected, so subclass lookups can use them.
        /// </summary>
        protected static readonly string STATUS_AND_DIRECTION_KEYSTORE_NAME = "StatusAndDirection";
        protected static readonly string STATUS_AND_DIRECTION_PRIO_KEYSTORE_NAME = "StatusAndDirectionPrio";

        /// <summary>
        /// Shared by every instance; each call site below reaches it through ?., so a missing
        /// logger only silences output.
        /// </summary>
        private static readonly ILog log = LogManager.GetClassLogger(typeof(CachedReplicaEvents));
        
        /// <summary>
        /// Raised after each load attempt that finishes or finally fails. A finished load passes
        /// the elapsed time with a null exception, and a failed one passes the last exception.
        /// </summary>
        public event EventHandler<LoadedEventArgs> Loaded;
        /// <summary>
        /// False while Load is rebuilding the cache and true once the rebuild ends; a failed load
        /// leaves it false.
        /// </summary>
        public bool IsLoaded { get; protected set; }

        /// <summary>
        /// Serializes every mutating operation so that each database change and its matching cache
        /// change run as one step. Monitor locks are reentrant, so the recursive AddRange call and
        /// the Load inside Validate can run under it.
        /// </summary>
        protected readonly object writeLock = new object();
        /// <summary>
        /// Guards continuousDatabaseConnection during open, close and the check in
        /// GetPersistentUnitOfWork.
        /// </summary>
        private readonly object uowLock = new object();
        /// <summary>
        /// Held by Load during the whole rebuild, and briefly by the eventCache property, so any
        /// reader or writer blocks until a reload has finished.
        /// </summary>
        private readonly object cacheLoadLock = new object();
        /// <summary>
        /// While this is non-null, every operation shares it and none of them dispose it; only
        /// CloseContinuousDatabaseConnection disposes it.
        /// </summary>
        protected IBaseUnitOfWork continuousDatabaseConnection;

        /// <summary>
        /// Set once by Dispose(bool) so that later calls do nothing.
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// Backing field used directly by Load and Dispose. Other code goes through eventCache so
        /// that it waits for a reload in progress.
        /// </summary>
        protected NmdCache<string, Models.Event> _eventCache;

        /// <summary>
        /// Takes cacheLoadLock only to read the reference, which means it waits while Load holds
        /// the lock. After Dispose it returns null, and any member that uses it then throws.
        /// </summary>
        protected NmdCache<string, Models.Event> eventCache { get { lock (cacheLoadLock) { return _eventCache; } } }

        #region constructor
        /// <summary>
        /// The cache and its indexes exist from construction, but they stay empty until Load or
        /// LoadAsync is called.
        /// </summary>
        public CachedReplicaEvents()
        {
            SetupCache();
        }

        /// <summary>
        /// Configures the cache and registers the primary key and every alternate index. Every key
        /// function has to produce the same text the lookups and deletes below build, or those
        /// calls find nothing.
        /// </summary>
        private void SetupCache() {
            // The cache returns copies, so changing an event read from it has no effect until the
            // event is written back through Update or UpdateRange, as Reset does.
            _eventCache = new NmdCache<string, Models.Event>(
                new NmdCacheDesc
                {
                    ReturnCopies = true,
                    SaveChangedExplicit = false
                }
            );
            // The primary key is Path + SyncType + EventType joined with no separator. For
            // example, "a/b.txt" with Local and New gives "a/b.txtLocalNew".
            // Delete(string, SyncPathType) rebuilds this same format to remove one entry, so both
            // places must change together.
            _eventCache.SetDefaultKeyFunction(e => $"{e.Path}{e.GetSyncType()}{e.GetEventType()}");
            // A null Path is indexed as "", so GetByPath(null) and GetByPath("") both find events
            // whose Path is null.
            _eventCache.AddAltKeystore<string>(name: PATH_KEYSTORE_NAME, func: (k, e) => e.Path ?? "");
            _eventCache.AddAltKeystore<string>(name: PARENT_KEYSTORE_NAME, func: (k, e) => e.Parent ?? "");
            _eventCache.AddAltKeystore<string>(name: PATH_KEY_KEYSTORE_NAME, func: (k, e) => e.PathKey ?? "");
            _eventCache.AddAltKeystore<string>(name: WORKSPACE_KEYSTORE_NAME, func: (k, e) => e.WorkspaceName ?? "");
            _eventCache.AddAltKeystore<string>(name: RECURSIVE_MODE_KEYSTORE_NAME, func: (k, e) => e.RecursiveMode ?? "");
            // Indexed by the enum name, so Delete(SyncStatus) removes entries by passing
            // status.ToString().
            _eventCache.AddAltKeystore<string>(name: SYNCSTATUS_KEYSTORE_NAME, func: (k, e) => e.GetSyncStatus().ToString() ?? "");
            _eventCache.AddAltKeystore<string>(name: SYNCPATHTYPE_KEYSTORE_NAME, func: (k, e) => e.GetSyncType().ToString() ?? "");
            // A bool interpolates as "True" or "False", so events with status Syncing get "False"
            // and every other event gets "True".
            _eventCache.AddAltKeystore<string>(name: NOT_SYNCING_KEYSTORE_NAME, func: (k, e) => $"{e.GetSyncStatus() != SyncStatus.Syncing}");
            // Path and sync type are joined with no separator, so "dir/file" with Local gives
            // "dir/fileLocal".
            _eventCache.AddAltKeystore<string>(name: PATH_AND_SYNCTYPE_KEYSTORE_NAME, func: (k, e) => $"{e.Path}{e.GetSyncType()}");
            _eventCache.AddAltKeystore<string>(name: PATH_AND_SYNCSTATUS_KEYSTORE_NAME, func: (k, e) => $"{e.Path}{e.GetSyncStatus()}");
            _eventCache.AddAltKeystore<string>(name: PATH_AND_NOT_SYNCING_KEYSTORE_NAME, func: (k, e) => $"{e.Path}{e.GetSyncStatus() != SyncStatus.Syncing}");
            // Status and direction are joined with no separator, giving text such as "ToSync"
            // followed by the direction name.
            _eventCache.AddAltKeystore<string>(name: STATUS_AND_DIRECTION_KEYSTORE_NAME, func: (k, e) => $"{e.GetSyncStatus()}{e.GetSyncDirection().ToString()}");
            // Same as the previous index with "True" or "False" appended for IsHighPriority.
            _eventCache.AddAltKeystore<string>(name: STATUS_AND_DIRECTION_PRIO_KEYSTORE_NAME, func: (k, e) => $"{e.GetSyncStatus()}{e.GetSyncDirection().ToString()}{e.IsHighPriority.ToString()}");
        }
        #endregion constructor
        #region load
        /// <summary>
        /// Public entry point; it allows five retries after the first attempt, so a load makes at
        /// most six attempts.
        /// </summary>
        public void Load()
        {
            // Runs synchronously on the caller's thread; LoadAsync wraps this same call in
            // Task.Run.
            Load(5);
        }

        /// <summary>
        /// Load events from storage.
        /// </summary>
        /// <param name="pRetries">Number of retries.</param>
        private void Load(int pRetries = 5)
        {
            // Created outside the try so that the failure path can still report how long the last
            // attempt ran.
            Stopwatch watch = new Stopwatch();
            try
            {
                // Uses the continuous connection when one is open; otherwise the next line
                // disposes this fresh unit of work when the block ends.
                IBaseUnitOfWork work = GetPersistentUnitOfWork();
                // A null expression in using is allowed and disposes nothing. That is the case
                // while a continuous connection exists, so a connection that is shared is never
                // closed here.
                using (continuousDatabaseConnection == null ? work : null)
                {
                    // Holding cacheLoadLock makes every eventCache access elsewhere wait, so no
                    // one sees the cache half filled.
                    lock (cacheLoadLock)
                    {
                        IsLoaded = false;
                        watch.Start();

                        // Empties the cache before refilling it, so a failure in GetAll leaves it
                        // empty and IsLoaded false until a retry succeeds.
                        _eventCache.Clear();
                        _eventCache.SaveChanges();

                        // Reads every stored event into memory; the whole table is copied into the
                        // cache.
                        List<Models.Event> dbEvents = work.Events.GetAll().ToList();
                        _eventCache.SetRange(dbEvents);
                        _eventCache.SaveChanges();

                        watch.Stop();
                        // Only reached when both the read and the fill succeeded.
                        IsLoaded = true;
                    }

                    // Raised outside the lock, so handlers can read from the cache without
                    // waiting.
                    Loaded?.Invoke(this, new LoadedEventArgs(watch.Elapsed, null));

                    // Validate is called with pReloadOnError false, so a count mismatch after
                    // loading triggers another Load only if duplicate rows were removed. That
                    // keeps the reload chain from repeating once no duplicates are left.
                    Validate(work, false);
                }
            }
            catch (Exception e)
            {
                // Each retry is a recursive call with one fewer retry left. Validate calls
                // Load(0), which makes exactly one attempt.
                if (pRetries > 0)
                {
                    log.Debug($"Loading CachedReplicaEvents failed. Retries left: {pRetries - 1}", e);
                    // The return keeps the failure log and event below from also running for an
                    // attempt whose retry already reported the result.
                    Load(pRetries - 1);
                    return;
                }
                // Reached only when the retries run out; it logs the final exception and does not
                // throw.
                log.Error("Error loading CachedReplicaEvents. Retries failed", e);
                // Tells listeners that loading failed. The exception is passed in the arguments
                // instead of being thrown.
                Loaded?.Invoke(this, new LoadedEventArgs(watch.Elapsed, e));
            }
        }

        /// <summary>
        /// Runs the synchronous load on the thread pool; the task finishes once Load has returned.
        /// </summary>
        public async Task LoadAsync()
        {
            await Task.Run(() => Load());
        }
        #endregion load

        #region Context Management
        /// <summary>
        /// Returns the open continuous connection if there is one, or else a new unit of work that
        /// the caller owns and has to dispose. Every operation pairs this with its using(... ? work
        /// : null) block to get that ownership right.
        /// </summary>
        protected IBaseUnitOfWork GetPersistentUnitOfWork()
        {
            // Only the check of the field is locked; building a new unit of work happens outside
            // uowLock.
            lock (uowLock)
            {
                if (continuousDatabaseConnection != null) return continuousDatabaseConnection;
            }
            return GetUnitOfWork();
        }

        /// <summary>
        /// Factory for a new unit of work; each call without a continuous connection uses a fresh
        /// one and disposes it afterwards.
        /// </summary>
        protected abstract IBaseUnitOfWork GetUnitOfWork();

        /// <summary>
        /// Subclasses answer queries by status and direction; the STATUS_AND_DIRECTION index is
        /// available to them.
        /// </summary>
        public abstract List<Models.Event> GetEventByStatusAndDirection(IEventInfo info);

        /// <summary>
        /// As above, with priority taken into account; the STATUS_AND_DIRECTION_PRIO index carries
        /// the flag.
        /// </summary>
        public abstract List<Models.Event> GetEventByStatusAndDirectionWithPrio(IEventInfo info);

        /// <summary>
        /// Opening again while a connection is already open keeps that connection.
        /// </summary>
        public bool OpenContinuousDatabaseConnection()
        {
            // Always returns true. Once opened, every later operation shares this one unit of work
            // until CloseContinuousDatabaseConnection runs.
            lock (uowLock)
            {
                if (continuousDatabaseConnection == null)
                {
                    continuousDatabaseConnection = GetUnitOfWork();
                }
                return true;
            }
        }

        /// <summary>
        /// Always returns true, and closing when nothing is open does nothing.
        /// </summary>
        public bool CloseContinuousDatabaseConnection()
        {
            lock (uowLock)
            {
                if (continuousDatabaseConnection != null)
                {
                    // Disposed here because the operations skip disposal while the field is set.
                    continuousDatabaseConnection.Dispose();
                    // Clearing the field makes later operations create, and dispose, their own
                    // units of work again.
                    continuousDatabaseConnection = null;
                }
                return true;
            }
        }
        #endregion Context Management

        #region delete
        /// <summary>
        /// Deletes every event at exactly this path, of any sync type, from the database and then
        /// from the cache. Any exception, including the count mismatch below, reaches the caller as
        /// EventUpdateExceptions.
        /// </summary>
        public List<Models.Event> Delete(string relativePath)
        {
            lock (writeLock)
            {
                // Obtained inside writeLock, so no other write can run between the database change
                // and the cache change.
                IBaseUnitOfWork work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // The returned list holds the rows removed by this call and is passed back
                        // to the caller unchanged.
                        List<Models.Event> deleteEvents = work.Events.DeleteByPath(relativePath);
                        // The cache is touched only if the database reported changed rows. With
                        // zero the deleted list is still returned and Validate decides whether a
                        // reload is needed.
                        if (work.Complete() > 0)
                        {
                            // Collects the Path of every cached event at this path, which yields
                            // relativePath once per matching event and becomes the key list for
                            // removal.
                            List<string> eventKeys = eventCache
                                .GetAllFromKey(relativePath, PATH_KEYSTORE_NAME)
                                .Select(e => e.Path.ToString()).ToList();
                            // Removes every cached entry whose Path index matches any key in the
                            // list.
                            List<KeyValuePair<bool, Models.Event>> removedEvents = eventCache.RemoveAllForAltKeys(eventKeys, PATH_KEYSTORE_NAME);
                            // A different count means the database and the cache disagreed about
                            // which events existed. The throw is caught just below and rethrown as
                            // EventUpdateExceptions, and Validate is skipped.
                            if (deleteEvents.Count != removedEvents.Count)
                            {
                                throw new EventDbAndCacheMightBeIncorrectExceptions($"Deleted {deleteEvents.Count} from DB but deleted {removedEvents.Count} from cache");
                            }
                        }
                        
                        // Runs with reload enabled, so a count mismatch between database and cache
                        // reloads the cache from the database.
                        Validate(work);
                        return deleteEvents;
                    }
                    catch (Exception e)
                    {
                        // The original exception is only logged; the exception thrown carries the
                        // message alone.
                        log?.Error("Could not delete by relativepath " + relativePath + ", some event evens might be invalid", e);
                        throw new EventUpdateExceptions("Could not delete by relativepath " + relativePath + ", some event evens might be invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes by the event's Path only, so every event at that path is removed, whatever its
        /// sync type.
        /// </summary>
        public List<Models.Event> Delete(Models.Event evnt)
        {
            return Delete(evnt.Path);
        }

        /// <summary>
        /// Deletes every event with this sync status; the cache removes them through the status
        /// index, keyed by the enum name.
        /// </summary>
        public List<Models.Event> Delete(SyncStatus status)
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // The returned list is compared in count with the cache removal below.
                        List<Models.Event> deletedEvents = work.Events.DeleteByStatus(status);
                        if (work.Complete() > 0)
                        {
                            // Removes every cached entry whose status text equals
                            // status.ToString().
                            List<KeyValuePair<bool, Models.Event>> removedEvents = eventCache.RemoveAllForAltKey(status.ToString(), SYNCSTATUS_KEYSTORE_NAME);
                            if (deletedEvents.Count != removedEvents.Count)
                            {
                                throw new EventDbAndCacheMightBeIncorrectExceptions($"Deleted {deletedEvents.Count} from DB but deleted {removedEvents.Count} from cache");
                            }
                        }

                        Validate(work);
                        return deletedEvents;
                    }
                    catch (Exception e)
                    {
                        log?.Error("Could not delete by syncstatus " + status.ToString() + ", some event evens might be invalid", e);
                        throw new EventUpdateExceptions("Could not delete by syncstatus " + status.ToString() + ", some event evens might be invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every event of this sync type; the cache side uses the sync-type index keyed by
        /// the enum name.
        /// </summary>
        public List<Models.Event> Delete(SyncPathType syncPathType)
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // Rows deleted from the database; returned to the caller after the count
                        // check.
                        List<Models.Event> deletedEvents = work.Events.DeleteBySyncPath(syncPathType);
                        if (work.Complete() > 0)
                        {
                            // Removes every cached entry whose sync type text matches.
                            List<KeyValuePair<bool, Models.Event>> removedEvents = eventCache.RemoveAllForAltKey<string>(syncPathType.ToString(), SYNCPATHTYPE_KEYSTORE_NAME);
                            if (deletedEvents.Count != removedEvents.Count)
                            {
                                throw new EventDbAndCacheMightBeIncorrectExceptions($"Deleted {deletedEvents.Count} from DB but deleted {removedEvents.Count} from cache");
                            }
                        }

                        Validate(work);
                        return deletedEvents;
                    }
                    catch (Exception e)
                    {
                        log?.Error("Could not delete by syncpathtype " + syncPathType.ToString() + ", some event evens might be invalid", e);
                        throw new EventUpdateExceptions("Could not delete by syncpathtype " + syncPathType.ToString() + ", some event evens might be invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every event with this recursive mode; the cache side uses the RecursiveMode
        /// index with the enum name.
        /// </summary>
        public List<Models.Event> Delete(RecursiveMode recursiveMode)
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        List<Models.Event> deletedEvents = work.Events.DeleteByRecursiveMode(recursiveMode);
                        if (work.Complete() > 0)
                        {
                            // Matches the cache index built from e.RecursiveMode, compared against
                            // recursiveMode.ToString().
                            List<KeyValuePair<bool, Models.Event>> removedEvents = eventCache.RemoveAllForAltKey<string>(recursiveMode.ToString(), RECURSIVE_MODE_KEYSTORE_NAME);
                            if (deletedEvents.Count != removedEvents.Count)
                            {
                                throw new EventDbAndCacheMightBeIncorrectExceptions($"Deleted {deletedEvents.Count} from DB but deleted {removedEvents.Count} from cache");
                            }
                        }

                        Validate(work);
                        return deletedEvents;
                    }
                    catch (Exception e)
                    {
                        log?.Error("Could not delete by recursiveMode " + recursiveMode.ToString() + ", some event evens might be invalid", e);
                        throw new EventUpdateExceptions("Could not delete by recursiveMode " + recursiveMode.ToString() + ", some event evens might be invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the events at the path and below it, of every sync type. The repository call
        /// decides which rows are below the path.
        /// </summary>
        public List<Models.Event> DeleteRecursive(string relativePath)
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // The cache is then cleaned path by path from this list.
                        List<Models.Event> deletedEvents = work.Events.DeleteBySyncPathRecursive(relativePath);
                        if (work.Complete() > 0)
                        {
                            // One key per deleted row; two deleted rows at the same path give the
                            // same key twice.
                            List<string> eventKeys = deletedEvents.Select(e => e.Path).ToList();
                            List<KeyValuePair<bool, Models.Event>> removedEvents = new List<KeyValuePair<bool, Models.Event>>();
                            // For each deleted path this removes every cached event at that path,
                            // whatever its sync type. A cached event that the database did not
                            // delete at such a path makes the totals differ.
                            foreach (var key in eventKeys)
                            {
                                List<KeyValuePair<bool, Models.Event>> removed = eventCache.RemoveAllForAltKey<string>(key.ToString(), PATH_KEYSTORE_NAME);
                                removedEvents.AddRange(removed);
                            }
                            // Compares the total removed from the cache across all paths with the
                            // number of deleted rows.
                            if (deletedEvents.Count != removedEvents.Count)
                            {
                                throw new EventDbAndCacheMightBeIncorrectExceptions($"Deleted {deletedEvents.Count} from DB but deleted {removedEvents.Count} from cache");
                            }
                        }

                        Validate(work);
                        return deletedEvents;
                    }
                    catch (Exception e)
                    {
                        log?.Error("Could not delete recursive " + relativePath + ", some event evens might be invalid", e);
                        throw new EventUpdateExceptions("Could not delete recursive " + relativePath + ", some event evens might be invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Like DeleteRecursive(string), limited to one sync type; the cache side uses the path
        /// plus sync type index.
        /// </summary>
        public List<Models.Event> DeleteRecursive(string relativePath, SyncPathType syncPathType)
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // The repository limits the recursive delete to rows of this sync type.
                        List<Models.Event> deletedEvents = work.Events.DeleteBySyncPathRecursive(relativePath, syncPathType);
                        if (work.Complete() > 0)
                        {
                            // Each deleted path is later combined with syncPathType to form the
                            // index key.
                            List<string> eventKeys = deletedEvents.Select(e => e.Path).ToList();
                            List<KeyValuePair<bool, Models.Event>> removedEvents = new List<KeyValuePair<bool, Models.Event>>();
                            foreach (var key in eventKeys)
                            {
                                // The key is built the same way as the index in SetupCache, for
                                // example "dir/fileLocal".
                                List<KeyValuePair<bool, Models.Event>> removed = eventCache.RemoveAllForAltKey($"{key}{syncPathType}", PATH_AND_SYNCTYPE_KEYSTORE_NAME);
                                removedEvents.AddRange(removed);
                            }
                            
                            if (deletedEvents.Count != removedEvents.Count)
                            {
                                throw new EventDbAndCacheMightBeIncorrectExceptions($"Deleted {deletedEvents.Count} from DB but deleted {removedEvents.Count} from cache");
                            }

                        }

                        Validate(work);
                        return deletedEvents;
                    }
                    catch (Exception e)
                    {
                        log?.Error("Could not delete recursive by syncpathtype " + syncPathType.ToString() + " path " + relativePath + ", some event evens might be invalid", e);
                        throw new EventUpdateExceptions("Could not delete recursive by syncpathtype " + syncPathType.ToString() + " path " + relativePath + ", some event evens might be invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Delete specific event.
        /// </summary>
        public Models.Event Delete(string relativePath, SyncPathType syncPath)
        {
            // Removes the one event with this path and sync type, or does nothing and returns null
            // when none is stored.
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // Returns null when no row matches, and the method then returns null after
                        // validating.
                        Models.Event deletedEvent = work.Events.GetByPathAndSyncPath(relativePath, syncPath);
                        if (deletedEvent != null)
                        {

                            // Removal is sent to the database first; the cache entry goes only
                            // after Complete.
                            work.Events.Remove(deletedEvent);
                            work.Complete();
                            // Rebuilds the primary key in the format set in SetupCache, path plus
                            // sync type plus event type. For example "a/b.txt", Local and New give
                            // "a/b.txtLocalNew".
                            if (eventCache.Remove($"{deletedEvent.Path}{deletedEvent.GetSyncType()}{deletedEvent.GetEventType()}", ref deletedEvent, false))
                            {
                                eventCache.SaveChanges();
                            }
                            
                        }
                       
                        // Runs even when nothing was found, so a cache that is out of step is
                        // repaired either way.
                        Validate(work);
                        return deletedEvent;
                    }
                    catch (Exception e)
                    {
                        log?.Error($"Could not delete by relativepath {relativePath} and SyncPathType {syncPath}, some event evens might be invalid", e);
                        throw new EventUpdateExceptions($"Could not delete by relatiovepath {relativePath} and SyncPathType {syncPath}, some event evens might be invalid");
                    }
                }
            }
        }
        #endregion delete
        #region get

        /// <summary>
        /// Returns cached events at each listed path whose status is anything other than Syncing,
        /// using the key path followed by "True". For example "a.txt" gives the key "a.txtTrue".
        /// </summary>
        public List<Models.Event> GetNotSyncingEvents(List<string> relativePaths)
        {
            List<Models.Event> events = new List<Models.Event>();
            foreach (var path in relativePaths)
            {
                // Each path is looked up separately, so a path listed twice returns its events
                // twice.
                List<Models.Event> evalues = eventCache.GetAllFromKey($"{path}{true}", PATH_AND_NOT_SYNCING_KEYSTORE_NAME).ToList();
                events.AddRange(evalues);
            }
            return events;
        }

        /// <summary>
        /// Returns cached events whose PathKey is the path itself or lies below it; the test is
        /// done in memory against the lowercased input.
        /// </summary>
        public List<Models.Event> GetEventAndAllChildren(string relativePath)
        {
            // A null path throws here, before the try, so it is not wrapped in
            // EventUpdateExceptions.
            relativePath = relativePath.ToLower();
            // Adds a trailing separator so that "docs" matches "docs" itself and "docs" plus
            // separator plus a child, but not "docs2". An empty path stays empty, so every event
            // matches.
            string slashedRelativePath = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(relativePath.ToLower());
            try
            {
                // The equality test catches the entry for the directory itself, which the prefix
                // with a trailing separator would miss.
                return eventCache.GetAll(e => e.PathKey.StartsWith(slashedRelativePath) || e.PathKey == relativePath, PATH_KEYSTORE_NAME).ToList();
            }
            catch (Exception e)
            {
                log?.Error("could not get some event evens might be invalid", e);
                throw new EventUpdateExceptions("Failed to Update a range of events, are invalide");
            }
        }

        #endregion get
        #region Update

        

        /// <summary>
        /// Uses the info's own path as the stored path.
        /// </summary>
        public Models.Event Create(IEventInfo eventInfo) {
            return Create(eventInfo.Path, eventInfo);
        }

        /// <summary>
        /// Creates one event through the repository and caches it when one is returned. Any failure
        /// is rethrown as EventSaveExceptions after the unit of work has been disposed.
        /// </summary>
        public Models.Event Create(string path, IEventInfo eventInfo)
        {
            lock (writeLock)
            {
                try
                {
                    IBaseUnitOfWork work = GetPersistentUnitOfWork();
                    using (continuousDatabaseConnection == null ? work : null)
                    {
                        // The repository may return null, and then nothing is cached.
                        Models.Event e = work.Events.Create(path, eventInfo);
                        work.Complete();
                        // Unlike the deletes, this caches the event without checking Complete's
                        // row count.
                        if (e != null)
                        {
                            eventCache.Set(e);
                            eventCache.SaveChanges();
                        }
                        Validate(work);
                        return e;
                    }
                }
                catch (Exception)
                {
                    // The caught exception is neither logged nor passed on, so only the path
                    // identifies the failure.
                    log?.Error("Could not create an event for path " + path + ".");
                    throw new EventSaveExceptions("Could not create an event for path " + path + ".");
                }
            }
        }

        /// <summary>
        /// The flag chooses between the repository's Create and CreateIfNotExists; the event is
        /// stored under the relative form of the path.
        /// </summary>
        public Models.Event Create(IPath pPath, IEventInfo pEventInfo, bool pUpdateIfExists)
        {
            lock (writeLock)
            {
                try
                {
                    IBaseUnitOfWork work = GetPersistentUnitOfWork();
                    using (continuousDatabaseConnection == null ? work : null)
                    {
                        Models.Event e = null;
                        // True sends the call to Create, the same call the other single-event
                        // overloads use.
                        if (pUpdateIfExists)
                        {
                            e = work.Events.Create(pPath.Relative, pEventInfo);
                        }
                        else
                        {
                            // When this returns null, no event is cached and the caller gets null.
                            e = work.Events.CreateIfNotExists(pPath.Relative, pEventInfo);
                        }
                        work.Complete();
                        // Set replaces the cached entry that has the same primary key.
                        if (e != null)
                        {
                            eventCache.Set(e);
                            eventCache.SaveChanges();
                        }
                        Validate(work);
                        return e;
                    }
                }
                catch (Exception)
                {
                    log?.Error("Could not create an event for path " + pPath.Relative + ".");
                    throw new EventSaveExceptions("Could not create an event for path " + pPath.Relative + ".");
                }
            }
        }

        /// <summary>
        /// Creates one event for each path, all sharing the same info; the repository handles the
        /// update flag.
        /// </summary>
        public List<Models.Event> Create(List<string> paths, IEventInfo eventInfo, bool pUpdateIfExists)
        {
            lock (writeLock)
            {
                try
                {
                    IBaseUnitOfWork work = GetPersistentUnitOfWork();

                    using (continuousDatabaseConnection == null ? work : null)
                    {
                        // The whole batch goes through one Complete, so the cache receives exactly
                        // what the repository returned.
                        List<Models.Event> events = work.Events.Create(paths, eventInfo, pUpdateIfExists);
                        work.Complete();

                        // An empty result skips the cache write but still validates.
                        if (events.Count > 0)
                        {
                            eventCache.SetRange(events);
                            eventCache.SaveChanges();
                        }
                        Validate(work);
                        return events;
                    }
                }
                catch (Exception)
                {
                    log?.Error("Could not add a range of events");
                    throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced");
                }
            }
        }

        /// <summary>
        /// Creates events from separate infos in one batch, with the same caching rules as the
        /// path-list overload.
        /// </summary>
        public List<Models.Event> Create(List<IEventInfo> eventInfoList, bool pUpdateIfExists)
        {
            lock (writeLock)
            {
                try
                {
                    IBaseUnitOfWork work = GetPersistentUnitOfWork();

                    using (continuousDatabaseConnection == null ? work : null)
                    {
                        // Returned events are cached together in a single SetRange call.
                        List<Models.Event> events = work.Events.Create(eventInfoList, pUpdateIfExists);
                        work.Complete();                     

                        if (events.Count > 0)
                        {
                            eventCache.SetRange(events);
                            eventCache.SaveChanges();
                        }
                        Validate(work);
                        return events;
                    }
                }
                catch (Exception)
                {
                    log?.Error("Could not add a range of events");
                    throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced");
                }
            }
        }
        /// <summary>
        /// Update a event.
        /// </summary>
        /// <param name="evnt">Event to update.</param>
        /// <returns>True if the event was updated.</returns>
        public bool Update(Models.Event evnt)
        {
            // Returns true whenever no exception occurs, even if Complete reports no changed row
            // and the cache is left alone.
            lock (writeLock)
            {
                try
                {
                    IBaseUnitOfWork work = GetPersistentUnitOfWork();

                    // Validate afterwards: a changed event type changes the cache key, which leaves
                    // the old copy behind until the cache is reloaded.
                    using (continuousDatabaseConnection == null ? work : null)
                    {
                        // The caller's object is passed to the repository, and the same object is
                        // then written into the cache.
                        work.Events.Update(evnt);

                        // Zero changed rows leaves the cache as it is, and Validate then compares
                        // counts.
                        if (work.Complete() > 0)
                        {
                            eventCache.Update(evnt);
                            eventCache.SaveChanges();
                        }
                        Validate(work);
                    }
                    
                    return true;
                }
                catch (Exception)
                {
                    log?.Error("Could not update an event with path: " + evnt.Path);
                    throw new EventSaveExceptions("Could not update an event with path: " + evnt.Path);
                }
            }
        }

        /// <summary>
        /// Update syncstatus
        /// </summary>
        public bool UpdateStatus(string relativePath, SyncStatus status)
        {
            // Sets the status of the event at this path in the database and then mirrors the
            // returned row into the cache. This method does not call Validate afterwards.
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // Returns null when no event matches the path; the method still returns
                        // true.
                        Models.Event evnt = work.Events.SetEventStatus(relativePath, status);
                        work.Complete();
                        // The cache is updated whenever a row came back, whatever Complete
                        // reported.
                        if (evnt != null)
                        {
                            eventCache.Update(evnt);
                            eventCache.SaveChanges();
                        }
                        // True is returned even when no event existed at the path.
                        return true;
                    }
                    catch (Exception e)
                    {
                        log?.Error("Could not set Syncstatus " + status.ToString() + " for relativePath " + relativePath, e);
                        throw new EventUpdateExceptions("Could not set Syncstatus " + status.ToString() + " for relativePath " + relativePath);
                    }
                }
            }
        }

        /// <summary>
        /// Sets one status on every event and copies each returned row into the cache. Validate is
        /// not called here.
        /// </summary>
        public bool UpdateStatusForAll(SyncStatus status)
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // The rows returned reflect the new status and replace their cached
                        // copies.
                        List<Models.Event> evnts = work.Events.SetEventStatusForAll(status);
                        work.Complete();
                        if (evnts.Count > 0)
                        {
                            eventCache.UpdateRange(evnts);
                            eventCache.SaveChanges();
                        }
                        return true;
                    }
                    catch (Exception e)
                    {
                        log?.Error("Could not set Syncstatus for all events to " + status.ToString() + ", some event evens might be invalid", e);
                        throw new EventUpdateExceptions("Could not set Syncstatus for all events to " + status.ToString() + ", some event evens might be invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Add a range of events.
        /// </summary>

        public bool AddRange(List<Models.Event> events)
        {
            lock (writeLock)
            {
                try
                {
                    // An empty list returns before any unit of work is created.
                    if (events.Count == 0) return true;

                    IBaseUnitOfWork work;

                    work = GetPersistentUnitOfWork();

                    using (continuousDatabaseConnection == null ? work : null)
                    {
                        int count = 0;

                        // The first attempt inserts the whole batch. If it fails, the batch is
                        // split in half recursively until the failing single events are found and
                        // stored by update instead.
                        try
                        {
                            work.Events.AddRange(events);
                            count = work.Complete();
                        }
                        catch
                        {
                            // Count is at least 2 here, so Count / 2 is at least 1 and each chunk
                            // holds at least one event. For example, 5 events are split into
                            // chunks of size 2.
                            if (events.Count > 1)
                            {
                                // Each recursive call caches and validates its own chunk. This
                                // frame's count stays 0, so it skips the SetRange below.
                                foreach (var eventChunk in ListExt.ChunkList(events, events.Count / 2))
                                {
                                    AddRange(eventChunk);
                                }

                            }
                            else
                            {
                                // A single event that failed to insert is written as an update,
                                // which covers an event that already exists.
                                work.Events.UpdateRange(events);
                                count = work.Complete();
                            }
                        }
                        
                        // Only caches when this frame's own database write reported rows, so
                        // recursive chunks are not cached twice.
                        if (count > 0)
                        {
                            eventCache.SetRange(events);
                            eventCache.SaveChanges();
                        }
                        Validate(work);

                        // True whenever this line is reached with a non-negative count; failures
                        // leave through the catch as EventSaveExceptions.
                        return count >= 0;
                    }
                }
                catch (Exception e)
                {
                    log?.Error("Could not add a range of events", e);
                    throw new EventSaveExceptions("Failed to add a range of events, these nodes cannot be synced");
                }
            }
        }

        /// <summary>
        /// Loads the stored rows by ID, copies each caller event's members onto its row, and saves
        /// them. IDs with no row in the database are skipped, in the cache too.
        /// </summary>
        public bool UpdateRange(List<Models.Event> events)
        {
            lock (writeLock)
            {
                try
                {
                    if (events.Count == 0) return true;

                    IBaseUnitOfWork work;

                    // IDs are matched against stored rows; an ID that is not stored is left out of
                    // the update.
                    List<string> ids = events.Select(e => e.ID).ToList();
                
                    work = GetPersistentUnitOfWork();

                    using (continuousDatabaseConnection == null ? work : null)
                    {
                        // The rows loaded by ID are the objects that get saved and cached, not the
                        // caller's instances.
                        List<Models.Event> updateEvents = work.Events.Find(dbEvent => ids.Contains(dbEvent.ID)).ToList();
                        foreach (var updateEvent in updateEvents)
                        {
                            // If the input holds several events with the same ID, First picks the
                            // earliest one, and the later ones are ignored.
                            events.First(e => e.ID == updateEvent.ID).CloneMembersTo(updateEvent);
                        }
                        work.Events.UpdateRange(updateEvents);

                        // The cache receives the database rows only when Complete reported
                        // changes.
                        if (work.Complete() > 0)
                        {
                            eventCache.UpdateRange(updateEvents);
                            eventCache.SaveChanges();
                        }
                        Validate(work);
                    }
                    return true;
                }
                catch (Exception)
                {
                    log?.Error("Could not update a range of events");
                    throw new EventSaveExceptions("Failed to update a range of events, these nodes cannot be synced");
                }
            }
        }

        /// <summary>
        /// Marks every Local event at or below the path with Revert = "True". The path test
        /// adds a separator on both sides, so a directory matches itself and "dir" does not match
        /// "dir2".
        /// </summary>
        public bool RevertLocalChanges(string pRelativePath)
        {
            lock (writeLock)
            {
                try
                {
                    IBaseUnitOfWork work = GetPersistentUnitOfWork();
                    using (continuousDatabaseConnection == null ? work : null)
                    {
                        // The input path is lowercased and given a trailing separator; each
                        // event's PathKey gets a separator but is not lowercased here.
                        string slashedRelativePath = IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(pRelativePath.ToLower());
                        List<Models.Event> updateEvents = new List<Models.Event>();
                        // The whole list of Local events is read and filtered in memory,
                        // because the path test cannot be turned into a database query.
                        string localChange = SyncPathType.Local.ToString();
                        // SyncType is stored as text, so the filter compares it with the enum
                        // name.
                        foreach (var evnt in work.Events.Find(e => e.SyncType == localChange).ToList())
                        {
                            if (IO.Path.PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(evnt.PathKey).StartsWith(slashedRelativePath))
                            {
                                // Revert is a text column, so the flag is stored as "True".
                                evnt.Revert = true.ToString();
                                updateEvents.Add(evnt);
                            }
                        }
                        work.Events.UpdateRange(updateEvents);

                        // With no matching events the update list is empty and the cache stays as
                        // it is.
                        if(work.Complete() > 0)
                        {
                            eventCache.UpdateRange(updateEvents);
                            eventCache.SaveChanges();
                        }
                        Validate(work);

                        return true;
                    }
                }
                catch (Exception)
                {
                    log?.Error("Could not update a range of events");
                    throw new EventSaveExceptions("Failed to update a range of events, these nodes cannot be synced");
                }
            }
        }

        /// <summary>
        /// Remove a group of events.
        /// </summary>
        public bool RemoveRange(List<Models.Event> events)
        {
            lock (writeLock)
            {
                try
                {
                    // An empty list returns true without touching the database.
                    if (events.Count == 0) return true;

                    IBaseUnitOfWork work;

                    List<string> ids = events.Select(e => e.ID).ToList();

                    work = GetPersistentUnitOfWork();

                    using (continuousDatabaseConnection == null ? work : null)
                    {
                        // Only stored rows matching the callers' IDs are deleted from the
                        // database.
                        List<Models.Event> deleteEvents = work.Events.Find(dbEvent => ids.Contains(dbEvent.ID)).ToList();

                        work.Events.RemoveRange(deleteEvents);

                        if (work.Complete() > 0)
                        {
                            // The cache removes the caller's objects, which include any whose ID
                            // was not found in the database, once any row was deleted.
                            eventCache.RemoveRange(events);
                            eventCache.SaveChanges();
                        }
                        Validate(work);
                    }
                    return true;
                }
                catch (Exception)
                {
                    log?.Error("Could not remove a range of events");
                    throw new EventSaveExceptions("Failed to remove a range of events, these nodes cannot be synced");
                }
            }

        }
        /// <summary>
        /// Clear all events.
        /// </summary>
        public bool Clear()
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // Removes every stored event; the row count from Complete is not checked.
                        work.Events.ClearEvents();
                        work.Complete();

                        // The cache is emptied even if the database reported no rows, so both end
                        // up empty.
                        eventCache.Clear();
                        eventCache.SaveChanges();

                        Validate(work);
                    }
                    catch (Exception e)
                    {
                        log?.Error("Could not clear events, some event evens might be invalid", e);
                        throw new EventUpdateExceptions("Failed to clear events, are invalid");
                    }

                }
            }
            // Reached only on success; a failure leaves through the EventUpdateExceptions above.
            return true;
        }

        /// <summary>
        /// The base version counts every cached event, and a subclass may narrow what counts as
        /// new.
        /// </summary>
        public virtual int GetNewEventsCount() {
            return eventCache.Objects.Count();
        }

        /// <summary>
        /// The base version returns copies of every cached event.
        /// </summary>
        public virtual List<Models.Event> GetNewEvents()
        {
            return eventCache.GetAll().ToList();
        }

        /// <summary>
        /// Returns one event at the exact path, or null; the cache decides which one when several
        /// sync types share that path.
        /// </summary>
        public Models.Event GetByPath(string relativePath) {
            // A null path becomes "", matching the way the index stores a null Path.
            if (eventCache.TryGet<string>(relativePath ?? "", PATH_KEYSTORE_NAME, out Models.Event evnt)) {
                return evnt;
            }
            return null;
        }

        /// <summary>
        /// Returns every cached event at the exact path, of all sync types; a null path is looked
        /// up as "".
        /// </summary>
        public List<Models.Event> GetAllByPath(string relativePath)
        {
            return eventCache.GetAllFromKey<string>(relativePath ?? "", PATH_KEYSTORE_NAME).ToList();
        }

        public List<Models.Event> GetAllByPathKey(string pathKey)
        {
            return eventCache.GetAllFromKey<string>(pathKey ?? "", PATH_KEY_KEYSTORE_NAME).ToList();
        }

        /// <summary>
        /// Concatenates the per-path results in input order, so repeated paths repeat their events.
        /// </summary>
        public List<Models.Event> GetAllByPaths(List<string> paths)
        {
            List<Models.Event> events = new List<Models.Event>();
            foreach (var path in paths)
            {
                events.AddRange(GetAllByPath(path));
            }
            return events;
        }

        /// <summary>
        /// Concatenates the per-PathKey results in input order; a null key is looked up as "".
        /// </summary>
        public List<Models.Event> GetAllByPathKeys(List<string> pathKeys)
        {
            List<Models.Event> events = new List<Models.Event>();
            foreach (var key in pathKeys)
            {
                events.AddRange(GetAllByPathKey(key));
            }
            return events;
        }

        /// <summary>
        /// Events which will be saved to be saved to the database (some changes can be through some old events). As ToCreate can be a problem with high priority events, a preprocessing is necessary to get some sort of order.
        /// </summary>
        /// <returns>Returns the 'quasi' to be inserted non duplicate events.</returns>
        public List<Models.Event> Create(IEnumerable<KeyValuePair<string, IEventInfo>> eventInfoToCreate, Dictionary<string, Models.Event> ignoreEvents)
        {
            // Builds new events with status ToSync from the infos, skips any whose PathKey and
            // sync type match an entry in ignoreEvents, inserts them in one batch and caches them.
            lock (writeLock)
            {
                IEventInfo currentEvt = null;
                List<Models.Event> events = new List<Models.Event>();
                IBaseUnitOfWork work;
                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        foreach (var evt in eventInfoToCreate)
                        {
                            // The ignore map is checked with the info's PathKey; the pair's own
                            // key is not consulted.
                            string pathKey = evt.Value.PathKey;
                            currentEvt = evt.Value;

                            // Any info that is not a client info aborts the whole batch before
                            // anything is written, because the throw reaches the outer catch.
                            if (!(currentEvt is IClientEventInfo))
                            {
                                throw new InvalidCastException("Used IServerEventInfo instead of IClientEventInfo");
                            }
                            
                            IClientEventInfo info = currentEvt as IClientEventInfo;
                            // An ignored entry must match both PathKey and sync type. The same
                            // PathKey with another sync type is still created.
                            if (ignoreEvents.ContainsKey(pathKey) && info.SyncType == ignoreEvents[pathKey].GetSyncType())
                            {
                                continue;
                            }
                            // This changes the caller's info object before it is copied into the
                            // new event.
                            info.SyncStatus = SyncStatus.ToSync;
                            Models.Event persistentEvent = new Models.Event(info);

                            events.Add(persistentEvent);
                        }

                        try
                        {
                            // Adds the whole batch at once; unlike AddRange, there is no
                            // split-and-retry fallback.
                            work.Events.AddRange(events);
                        }
                        catch (Exception)
                        {
                            // Logs and rethrows; the outer catch then wraps the error in
                            // EventSaveExceptions.
                            log?.Error($"Failed to create events [EVENT] should fulll sync");
                            throw;
                        }
                        

                        // The new events are cached only when Complete reports inserted rows.
                        if (work.Complete() > 0)
                        {
                            eventCache.SetRange(events);
                            eventCache.SaveChanges();
                        }

                        Validate(work);
                        return events;
                    }
                    catch (Exception)
                    {
                        log?.Error("Could not createAndExclude a range of events");
                        // currentEvt holds the last info processed, so after a database failure it
                        // names the final item, not necessarily the one that failed.
                        string currentEventText = currentEvt != null ? " current event is " + currentEvt.ToString() : "";
                        throw new EventSaveExceptions("Failed to createAndExclude a range of events, these nodes cannot be synced " + currentEventText);
                    }
                }
            }
        }

        /// <summary>
        /// Marks a stored event ToSync and copies event type, direction and sync type from the
        /// client info as text. A true HighPriority sets the flag, while false leaves the current
        /// flag unchanged.
        /// </summary>
        private static void UpdateEvent(IClientEventInfo clientInfo, Models.Event dbEvent)
        {
            dbEvent.SyncStatus = SyncStatus.ToSync.ToString();
            dbEvent.EventType = clientInfo.EventType.ToString();
            dbEvent.SyncDirection = clientInfo.SyncDirection.ToString();
            dbEvent.SyncType = clientInfo.SyncType.ToString();
            if (clientInfo.HighPriority)
            {
                dbEvent.IsHighPriority = true;
            }
        }

        public List<Models.Event> GetAll()
        {
            return eventCache.GetAll().ToList();
        }

        public int Count()
        {
            return eventCache.Count;
        }
        /// <summary>
        /// Compiles the expression on every call and runs it in memory over the cached events; the
        /// database is not queried.
        /// </summary>
        public int Count(Expression<Func<Models.Event, bool>> predicate)
        {
            var expression = predicate.Compile();

            return eventCache.Objects.Count(expression);
        }

        /// <summary>
        /// Resets the database, then clears the high-priority flag and sets ToSync on every cached
        /// copy, as the database does.
        /// </summary>
        public void Reset()
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        work.Events.Reset();
                        work.Complete();
                        // The cache hands out copies, so these changed objects reach the cache
                        // only through the UpdateRange below.
                        List<Models.Event> allEvents = this.eventCache.GetAll().ToList();
                        foreach (var evt in allEvents)
                        {
                            // Mirrors the database reset in memory instead of reloading, so the
                            // two match without a full Load.
                            evt.IsHighPriority = false;
                            evt.SetSyncStatus(SyncStatus.ToSync);
                        }
                        // Runs whatever Complete returned.
                        eventCache.UpdateRange(allEvents);
                        eventCache.SaveChanges();

                        Validate(work);
                    }
                    catch (Exception e)
                    {
                        log?.Error("Could not reset, some event might be invalid", e);
                        throw new EventUpdateExceptions("Failed to Reset a range of events, some event might be invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one of several stored events at exactly the same path, of any sync type, deletes
        /// the rest and marks the kept one ToSync. The choice follows the order in which the
        /// database returns the rows.
        /// </summary>
        public bool NormalizeExistingPathEvents(Models.Event pEvent)
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // Rows are matched on the exact Path text, so events of different sync
                        // types at that path are merged too.
                        List<Models.Event> existingEvents = work.Events.Find(e => e.Path == pEvent.Path).ToList();
                        // With zero or one event there is nothing to merge, and the call returns
                        // without writing.
                        if (existingEvents.Count < 2)
                        {
                            return true;
                        }

                        // Default choice is the last row, used when no other rule below selects
                        // one.
                        Models.Event persistentEvent = existingEvents.Last();

                        // Rename and move take priority over other types. Each search keeps the
                        // last occurrence, and -1 means there is none.
                        int renameEventIndex = existingEvents.FindLastIndex(e => e.GetEventType() == EventType.Renamed);
                        int moveEventIndex = existingEvents.FindLastIndex(e => e.GetEventType() == EventType.Moved);
                        // Without a rename or move, the last DataUpdated wins, and failing that
                        // the last New. For example [New, DataUpdated, New] keeps index 1.
                        if (renameEventIndex == -1 && moveEventIndex == -1)
                        {
                            int changeEventIndex = existingEvents.FindLastIndex(e => e.GetEventType() == EventType.DataUpdated);
                            int createEventIndex = existingEvents.FindLastIndex(e => e.GetEventType() == EventType.New);
                            if (changeEventIndex != -1)
                            {
                                if (changeEventIndex < existingEvents.Count)
                                {
                                    persistentEvent = existingEvents[changeEventIndex];
                                }
                            }
                            else if (createEventIndex != -1 && createEventIndex < existingEvents.Count)
                            {
                                persistentEvent = existingEvents[createEventIndex];
                            }
                        }

                        // A rename wins only if it comes after the last move. For example [Moved,
                        // Renamed] keeps the rename, while [New, Renamed, DataUpdated, Moved]
                        // keeps the move at index 3. When both are -1, neither branch runs.
                        if (renameEventIndex > moveEventIndex)
                        {
                            if (renameEventIndex < existingEvents.Count)
                            {
                                persistentEvent = existingEvents[renameEventIndex];
                            }
                        }
                        else if (moveEventIndex != -1)
                        {
                            // A move is kept when there is no rename or the rename comes earlier
                            // in the list.
                            persistentEvent = existingEvents[moveEventIndex];
                        }

                        // Taking the kept row out of the list leaves only the rows to be deleted.
                        if (persistentEvent != null)
                        {
                            existingEvents.Remove(persistentEvent);
                        }

                        // Deletes every other row at the path in the same unit of work as the
                        // update below.
                        work.Events.RemoveRange(existingEvents);

                        // The kept row is reset to ToSync so that it syncs again.
                        persistentEvent.SetSyncStatus(SyncStatus.ToSync);
                        work.Events.Update(persistentEvent);

                        work.Complete();

                        // After Remove, the list holds only the rows that were deleted from the
                        // database; they leave the cache and the kept row is refreshed there.
                        eventCache.RemoveRange(existingEvents);
                        eventCache.Update(persistentEvent);
                        eventCache.SaveChanges();

                        // Validates without forcing a reload; Load runs only if duplicate rows are
                        // found and removed.
                        Validate(work, false);

                        return true;
                    }
                    catch (Exception e)
                    {
                        log?.Error("could not normalize, some event might be invalid", e);
                        throw new EventUpdateExceptions("Failed to Normalize a range of events, some events might be invalid");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes extra stored rows that share both SyncType and Path, keeping the first row of
        /// each group in database order. Returns the rows Complete reports, or 0 if there were no
        /// duplicates.
        /// </summary>
        private int ClearDuplicates(IBaseUnitOfWork work)
        {
            int count = 0;
            List<Models.Event> removeDuplicates = new List<Models.Event>();
            // Reads the whole table and groups it in memory. For example, three rows with the same
            // path and Local give one group of three, and two of them are removed.
            foreach (var duplicates in work.Events.GetAll().GroupBy(e => new { e.SyncType, e.Path }).Where(r => r.Count() > 1).ToList())
            {
                removeDuplicates.AddRange(duplicates.Skip(1));
            }
            log?.Debug($"Found {removeDuplicates.Count()} duplicates");

            // Complete is only called when there is something to remove, so a clean table writes
            // nothing.
            if (removeDuplicates.Count() > 0)
            {
                work.Events.RemoveRange(removeDuplicates);
                count = work.Complete();
                log?.Debug($"Removed {count} rows");
            }
            return count;
        }

        /// <summary>
        /// Checks database and cache only by comparing their counts, so a cache with the right
        /// count and wrong content passes. On a mismatch it removes duplicate rows and reloads the
        /// cache.
        /// </summary>
        protected void Validate(IBaseUnitOfWork work, bool pReloadOnError = true)
        {
            // Counts rows through the given unit of work, which is the caller's, so uncommitted
            // state there is part of the count.
            int dbCount = work.Events.Count();
            int evtCacheCount = this.eventCache.Count;
            // Equal counts end the check with no further work.
            if (dbCount != evtCacheCount)
            {
                log?.Warn($"EventCache validation failed: DB count = {dbCount} Cache count = {evtCacheCount}");
                log?.Info("Checking for 'duplicate' events with same Path + SyncType (shouldn't exist). Can also happen if a database error occurred.");
                // The single | evaluates both sides, so duplicates are cleared even when a reload
                // is already due because pReloadOnError is true.
                if(ClearDuplicates(work) > 0 | pReloadOnError)
                {
                    log?.Info("Reloading cache to attempt to resolve..");
                    // Load(0) makes one attempt with no retries and rebuilds the whole cache from
                    // the database.
                    this.Load(0);
                }
                
            }
        }

        /// <summary>
        /// Deletes the events at this path with this sync status; the cache side uses the path plus
        /// status index.
        /// </summary>
        public List<Models.Event> Delete(string pRelativePath, SyncStatus pSyncStatus)
        {
            lock (writeLock)
            {
                IBaseUnitOfWork work;

                work = GetPersistentUnitOfWork();

                using (continuousDatabaseConnection == null ? work : null)
                {
                    try
                    {
                        // Matching rows are fetched first, so an empty result skips the database
                        // write.
                        List<Models.Event> deletedEvents = work.Events.GetByPathAndSyncStatus(pRelativePath, pSyncStatus);
                        // With no matches nothing is deleted, but Validate still runs and the
                        // empty list is returned.
                        if (deletedEvents.Any())
                        {
                            work.Events.RemoveRange(deletedEvents);
                            if (work.Complete() > 0)
                            {
                                // Builds the key in the same form as the index, path followed by
                                // status, for example "a.txtToSync".
                                List<KeyValuePair<bool, Models.Event>> removedEvents = eventCache.RemoveAllForAltKey<string>($"{pRelativePath}{pSyncStatus}", PATH_AND_SYNCSTATUS_KEYSTORE_NAME);
                                if (deletedEvents.Count != removedEvents.Count)
                                {
                                    throw new EventDbAndCacheMightBeIncorrectExceptions($"Deleted {deletedEvents.Count} from DB but deleted {removedEvents.Count} from cache");
                                }
                            }
                        }
                        
                        Validate(work);

                        return deletedEvents;
                    }
                    catch (Exception e)
                    {
                        log?.Error($"Could not delete by RelativePath {pRelativePath} and SyncStatus {pSyncStatus}, some event evens might be invalid", e);
                        throw new EventUpdateExceptions($"Could not delete by RelativePath {pRelativePath} and SyncStatus {pSyncStatus}, some event evens might be invalid");
                    }
                }
            }
        }
        #endregion Update

        #region Cleanup

        /// <summary>
        /// Runs the cleanup for the explicit dispose and suppresses the finalizer, which only sets
        /// the flag.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the cache and closes a continuous connection that is still open, only on the
        /// explicit path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call returns at once, whichever path the first one took.
            if (disposed)
                return;

            if (disposing)
            {
                // Closes any continuous connection, since open operations never dispose it
                // themselves.
                CloseContinuousDatabaseConnection();
                eventCache?.Dispose();
                // After this, eventCache returns null, so any later use of this object throws.
                _eventCache = null;
            }

            // Set on both paths, so a finalizer run after Dispose does nothing.
            disposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called; with disposing false it does no cleanup and
        /// only sets the flag.
        /// </summary>
        ~CachedReplicaEvents()
        {
            Dispose(false);
        }
        #endregion Cleanup

    }
}
