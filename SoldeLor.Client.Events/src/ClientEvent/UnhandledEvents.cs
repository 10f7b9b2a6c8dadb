/*
 * Creates, lists and clears unhandled-event rows through the UnhandledEvents repository of a
 * client unit of work built from SQLite connection info. Once opened, a continuous unit of work is
 * shared by every call and stays open until it is closed or disposed; otherwise each call makes
 * and disposes its own. Writes commit with Complete. Failures are logged and rethrown as a plain
 * Exception that keeps the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeLor.Client.DB;
using SoldeLor.DB.Models;
using Logging;
using DB.UnifOfWork;
using DB.Repository;
using DB.Data.Connection;

namespace SoldeLor.ClientEvent
{
    public class UnhandledEvents : IUnhandledEvents
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(UnhandledEvents));
        /// <summary>
        /// While non-null, it is shared by every method and never disposed by them. Only
        /// CloseContinuousDatabaseConnection, directly or through Dispose(true), releases it.
        /// </summary>
        protected IClientUnitOfWork continuousDatabaseConnection;
        private readonly ISqlLiteInfo databaseConnectionInfo;
        protected bool disposed;
        /// <summary>
        /// Guards continuousDatabaseConnection in the get, open and close methods.
        /// </summary>
        private readonly object uowLock = new object();
        public UnhandledEvents(ISqlLiteInfo databaseConnectionInfo)
        {
            this.databaseConnectionInfo = databaseConnectionInfo;
        }



        /// <summary>
        /// Overridable source of new units of work, used both per call and for the continuous
        /// connection.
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
            // Returns the shared unit of work when one is open. Otherwise a new one is built
            // outside the lock and belongs to the caller.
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
                // When no connection is open, this does nothing but return true.
                if (continuousDatabaseConnection != null)
                {
                    continuousDatabaseConnection.Dispose();
                    continuousDatabaseConnection = null;
                }
                return true;
            }

        }
        public List<UnhandledEvent> GetAll()
        {
            try
            {
                var uow = GetPersistentUnitOfWork();
                // The using disposes only a unit of work made for this call. ToList reads the rows
                // before that happens.
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    return uow.UnhandledEvents.GetAll().ToList();
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not get all unhandlled events");
                throw new Exception("Could not get all unhandlled events", ex);
            }
        }
        public UnhandledEvent Create(SoldeLor.DB.Models.Event evnt)
        {
            try
            {
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    // The event is wrapped in an UnhandledEvent and saved. The object the
                    // repository returns is handed back after Complete.
                    var result = uow.UnhandledEvents.Create(new UnhandledEvent(evnt));
                    uow.Complete();
                    return result;
                }
            }
            catch (Exception ex)
            {

                log.Error("Could not create unhandled event " + evnt.Path);
                throw new Exception("Could not create unhandled event " + evnt.Path, ex);
            }

        }
        public List<UnhandledEvent> Create(List<SoldeLor.DB.Models.Event> events)
        {
            try
            {
                var returnList = new List<UnhandledEvent>();
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {
                    // The whole list goes to the repository in one Create call and is committed by
                    // one Complete. An empty input list still reaches the repository.
                    returnList.AddRange(uow.UnhandledEvents.Create(events.Select(evnt => new UnhandledEvent(evnt)).ToList()));

                    uow.Complete();
                }
                return returnList;
            }
            catch (Exception ex)
            {
                log.Error("Could not create unhandled events ");
                throw new Exception("Could not create unhandled events ", ex);
            }

        }



        /// <summary>
        /// Closes a continuous connection that is still open and sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Only an explicit Dispose closes the continuous connection; the finalizer skips
                // this.
                CloseContinuousDatabaseConnection();
            }
            disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            // Keeps the finalizer from running once cleanup is done.
            GC.SuppressFinalize(this);
        }

        ~UnhandledEvents()
        {
            // Runs only when Dispose was never called, and leaves the unit of work alone.
            Dispose(false);
        }

        public List<UnhandledEvent> ClearAllUnhandledEvents()
        {
            try
            {
                var uow = GetPersistentUnitOfWork();
                using (continuousDatabaseConnection == null ? uow : null)
                {

                    // The list the repository reports for the clear is returned after Complete
                    // commits it.
                    var result = uow.UnhandledEvents.ClearUnhandledEvents();

                    uow.Complete();
                    return result;
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not clear all unhandled events");
                throw new Exception("Could not clear all unhandled events", ex);
            }
        }
    }
}
