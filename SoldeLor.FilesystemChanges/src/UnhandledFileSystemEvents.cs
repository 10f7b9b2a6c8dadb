/*
 * Stores filesystem events in a SQLite-backed unit of work so they can be listed, added or read
 * back and cleared later. Each operation uses the shared unit of work if
 * OpenContinuousDatabaseConnection has opened one. Otherwise it makes a fresh unit of work and
 * disposes it when the call ends. Every use, open and close of the shared unit of work happens
 * under uowLock. Failures are logged and rethrown wrapped in EventLoadExceptions or
 * EventCreateExceptions.
 */
using DB.Data.Connection;
using DB.UnifOfWork;
using IO.filesystem.Watcher;
using Logging;
using SoldeLor.Client.DB;
using SoldeLor.DB;
using SoldeLor.Event;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeLor.FilesystemChanges
{
    public interface IUnhandledFileSystemEvents
    {
        bool CloseContinuousDatabaseConnection();
        UnhandledFileSystemEvent Create(IFilesystemEvent fsEvent);
        List<UnhandledFileSystemEvent> Create(List<IFilesystemEvent> fsEvents);
        void Dispose();
        List<UnhandledFileSystemEvent> GetAll();
        bool OpenContinuousDatabaseConnection();
        List<UnhandledFileSystemEvent> ClearAllFileSystemEvents();
    }

    public class UnhandledFileSystemEvents : IUnhandledFileSystemEvents
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(UnhandledFileSystemEvents));
        /// <summary>
        /// This is null unless OpenContinuousDatabaseConnection has run with no
        /// CloseContinuousDatabaseConnection or Dispose since.
        /// </summary>
        protected IClientUnitOfWork continuousDatabaseConnection;
        private readonly ISqlLiteInfo databaseConnectionInfo;

        protected bool disposed;
        private readonly object uowLock = new object();

        public UnhandledFileSystemEvents(ISqlLiteInfo databaseConnectionInfo)
        {
            this.databaseConnectionInfo = databaseConnectionInfo;
        }

        /// <summary>
        /// Each call returns a new unit of work, which the caller owns. It is virtual, so a derived
        /// class can supply another unit of work.
        /// </summary>
        protected virtual IClientUnitOfWork GetUnitOfWork()
        {
            return new ClientUnitOfWork(this.databaseConnectionInfo);
        }

        /// <summary>
        /// Callers hold the lock for the whole call, so the shared unit of work cannot be opened
        /// or closed while they use it.
        /// </summary>
        protected IClientUnitOfWork GetPersistentUnitOfWork()
        {
            // A C# lock is reentrant, so the public methods that already hold uowLock can enter it
            // again here without blocking.
            lock (uowLock)
            {
                if (this.continuousDatabaseConnection != null)
                {
                    return this.continuousDatabaseConnection;
                }
            }
            // With no shared unit of work, the caller gets a new one and must dispose it.
            return GetUnitOfWork();
        }

        public bool OpenContinuousDatabaseConnection()
        {
            lock (this.uowLock) {
                // An open shared unit of work is kept, not replaced and left open.
                if (this.continuousDatabaseConnection == null)
                    this.continuousDatabaseConnection = this.GetUnitOfWork();
                return true;
            }
        }

        public bool CloseContinuousDatabaseConnection()
        {
            lock (this.uowLock)
            {
                if (this.continuousDatabaseConnection != null)
                {
                    // The shared unit of work is disposed and cleared. If none is open, nothing
                    // happens and true is still returned.
                    this.continuousDatabaseConnection.Dispose();
                    this.continuousDatabaseConnection = null;
                }
                return true;
            }
        }

        public List<UnhandledFileSystemEvent> GetAll()
        {
            try
            {
                lock (this.uowLock)
                {
                    var uof = this.GetPersistentUnitOfWork();
                    // A using on null is legal and disposes nothing. When the shared unit of work
                    // exists it stays open, and only a temporary one is disposed. The null test is
                    // made under the same lock that chose uof, so it matches.
                    using (this.continuousDatabaseConnection == null ? uof : null)
                    {
                        // ToList reads all rows before the temporary unit of work is disposed.
                        return uof.UnhandledFileSystemEvents.GetAll().ToList();
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Could not get all FileSystem events");
                throw new EventLoadExceptions("Could Get all FileSystem events", e);
            }
        }

        public UnhandledFileSystemEvent Create(IFilesystemEvent fsEvent)
        {            
            try
            {
                lock (this.uowLock)
                {
                    var uof = this.GetPersistentUnitOfWork();
                    using (this.continuousDatabaseConnection == null ? uof : null)
                    {
                        var e = uof.UnhandledFileSystemEvents.Create(fsEvent);
                        // Complete is reached only if Create succeeded. If Create throws, Complete
                        // is skipped and the error is wrapped below.
                        uof.Complete();
                        return e;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Could not create FileSystem event for path {0}", fsEvent.Path));
                throw new EventCreateExceptions($"Could Create FileSystem event for path {fsEvent.Path}", e);
            }
        }

        public List<UnhandledFileSystemEvent> Create(List<IFilesystemEvent> fsEvents)
        {
            try
            {
                var unhandledEvents = new List<UnhandledFileSystemEvent>();
                lock (this.uowLock)
                {
                    var uof = this.GetPersistentUnitOfWork();
                    using (this.continuousDatabaseConnection == null ? uof : null)
                    {                    
                        // All events go through one unit of work with a single Complete at the
                        // end. If any Create throws, Complete is skipped for the whole batch. An
                        // empty list still calls Complete and returns an empty list.
                        foreach (var fsEvent in fsEvents)
                        {
                            var unhandledEvent = uof.UnhandledFileSystemEvents.Create(fsEvent);
                            unhandledEvents.Add(unhandledEvent);
                        }
                        uof.Complete();
                    }
                }
                return unhandledEvents;
            }
            catch (Exception e)
            {
                log.Error("Could not create FileSystem events");
                throw new EventCreateExceptions("Could Create FileSystem events", e);
            }
        }

        ~UnhandledFileSystemEvents()
        {
            // The finalizer passes false, so the shared unit of work is not touched from the
            // finalizer thread.
            this.Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;
            // Only an explicit Dispose closes the shared unit of work. The disposed flag makes a
            // second call do nothing.
            if (disposing)
            {
                this.CloseContinuousDatabaseConnection();
            }
            this.disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the finalizer is not needed, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        public List<UnhandledFileSystemEvent> ClearAllFileSystemEvents()
        {
            try
            {
                lock (this.uowLock)
                {
                    var uof = this.GetPersistentUnitOfWork();
                    using (this.continuousDatabaseConnection == null ? uof : null)
                    {
                        // The events returned here come from the same unit of work that is then
                        // completed. Any failure, including in Complete, becomes an
                        // EventLoadExceptions.
                        var events = uof.UnhandledFileSystemEvents.ClearUnhandledFileSystemEvents();
                        uof.Complete();
                        return events;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Couldn't clear all FileSystem events", e);
                throw new EventLoadExceptions("Couldn't clear all FileSystem events", e);
            }
            
        }
    }
}
