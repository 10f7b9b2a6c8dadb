/*
 * Runs one sync step for a compared event and reports the outcome through events. A caller invokes
 * Run, which marks the handler busy, raises OnStart, asks the subclass's Handle for a result, and
 * then calls Completed to set progress to 100 and the ETA to zero. If any of these throws, the
 * exception is logged and mapped by ToSyncError to a SyncError, then raised as OnFailedPath, with
 * OnSpecialException raised first for out-of-memory. OnComplete is raised last with the result
 * code. The event-args classes carry the compared event to subscribers, together with a result
 * code, an error or an exception.
 */
using System;
using System.IO;
using IO;
using Logging;
using Messaging;
using Problems.Sync;
using SoldeLor.Event;
using SoldeLor.Replica;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Result code that Handle returns and OnComplete carries; Run substitutes FailedHandler when
    /// handling throws.
    /// </summary>
    public enum SyncHandleResult
    {
        Success,
        NodeDeleted,
        Conflict,
        UnknownError,
        FailedHandler
    }

    public interface ISyncHandler : IIdentifiable
    {
        ICompareEvent CompareEvent { get; }
        Guid SyncId { get; }
        bool IsBusy { get; }
        double Progress { get; }
        TimeSpan ETA { get; }

        event EventHandler<SyncHandleEventArgs> OnStart;
        event EventHandler<SyncHandleEventArgs> OnConflict;
        event EventHandler<SyncHandleEventArgs> OnComplete;
        event EventHandler<SyncHandleErrorEventArgs> OnFailedPath;
        event EventHandler<SyncHandleSpecialExceptionEventArgs> OnSpecialException;

        /// <summary>
        /// Handles the event once: raises OnStart, then OnComplete with the result; a failure is
        /// raised as OnFailedPath and completes with FailedHandler. It does not throw.
        /// </summary>
        void Run();
    }

    /// <summary>
    /// Base of the handlers, one per side, node type and change: Run wraps the subclass's Handle.
    /// </summary>
    public abstract class SyncHandler : ISyncHandler
    {
        /// <summary>
        /// Kept for subclasses; nothing in this class reads it.
        /// </summary>
        protected ISyncNodeCache nodeCache;
        protected ILog syncLog;

        public ICompareEvent CompareEvent { get; private set; }
        public ILocalReplica LocalReplica { get; private set; }
        public IRemoteReplica RemoteReplica { get; private set; }
        /// <summary>
        /// New for each handler instance, unlike SyncId, which is copied from the job identifiable
        /// passed to the constructor.
        /// </summary>
        public Guid UniqueId { get; } = Guid.NewGuid();
        public Guid SyncId { get; private set; }
        public bool IsBusy { get; private set; }
        public double Progress { get; protected set; }
        /// <summary>
        /// Starts at one second and is set to zero by Completed; subclasses may update it and
        /// Progress while they work.
        /// </summary>
        public TimeSpan ETA { get; protected set; } = TimeSpan.FromSeconds(1);

        public event EventHandler<SyncHandleEventArgs> OnStart;
        public event EventHandler<SyncHandleEventArgs> OnConflict;
        public event EventHandler<SyncHandleEventArgs> OnComplete;
        public event EventHandler<SyncHandleErrorEventArgs> OnFailedPath;
        public event EventHandler<SyncHandleSpecialExceptionEventArgs> OnSpecialException;

        protected SyncHandler(IIdentifiable pUniqueSyncjobId, ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache pNodeCache, ILog pLogger)
        {
            // Only the job's UniqueId is kept, so a null job argument throws here.
            SyncId = pUniqueSyncjobId.UniqueId;
            CompareEvent = pEvent;
            LocalReplica = pLocal;
            RemoteReplica = pRemote;
            nodeCache = pNodeCache;
            syncLog = pLogger;
        }

        /// <summary>
        /// A handler without its own work (a conflict still to be solved) leaves the event as a
        /// conflict.
        /// </summary>
        protected virtual SyncHandleResult Handle()
        {
            // Raises OnConflict before returning, so subscribers hear of the conflict here and
            // again through the Conflict code on OnComplete.
            InvokeOnConflict(this, SyncHandleEventArgs.GetEventArgs(CompareEvent, SyncHandleResult.Conflict));
            return SyncHandleResult.Conflict;
        }

        /// <summary>
        /// Run calls this only after Handle returns; an override that throws sends Run into its
        /// failure path even though Handle succeeded.
        /// </summary>
        protected virtual void Completed()
        {
            Progress = 100;
            ETA = TimeSpan.Zero;
        }

        protected void InvokeOnConflict(object sender, SyncHandleEventArgs e) => OnConflict?.Invoke(sender, e);

        public void Run()
        {
            IsBusy = true;
            var result = SyncHandleResult.FailedHandler;
            try
            {
                OnStart?.Invoke(this, SyncHandleEventArgs.GetEventArgs(CompareEvent));
                result = Handle();
                Completed();
            }
            catch (Exception ex)
            {
                syncLog?.Error($"{this} failed", ex);
                // Out-of-memory failures get an extra OnSpecialException before the ordinary
                // OnFailedPath, so listeners can react to them separately.
                if (ex is OutOfMemoryException)
                    OnSpecialException?.Invoke(this, new SyncHandleSpecialExceptionEventArgs(CompareEvent, ex));
                // Reports the database event behind the compare event; the exception is classified
                // by ToSyncError, e.g. a FileNotFoundException becomes PathNotFound.
                OnFailedPath?.Invoke(this, new SyncHandleErrorEventArgs(CompareEvent.Event, ToSyncError(ex)));
                result = SyncHandleResult.FailedHandler;
            }
            finally
            {
                // Runs on success and failure alike, so IsBusy is cleared and a subclass that
                // implements IDisposable is disposed before OnComplete is raised.
                IsBusy = false;
                (this as IDisposable)?.Dispose();
            }
            // Placed after the try block, so it is raised once per Run whether handling succeeded
            // or failed, carrying Handle's code or FailedHandler.
            OnComplete?.Invoke(this, SyncHandleEventArgs.GetEventArgs(CompareEvent, result));
        }

        /// <summary>
        /// The sync error a failure of this handler is reported with.
        /// </summary>
        protected virtual SyncError ToSyncError(Exception ex)
        {
            // Unwraps one level only: an AggregateException nested inside another matches no
            // branch below and ends as Unknown.
            if (ex is AggregateException ae && ae.InnerException != null)
                ex = ae.InnerException;
            // Order matters: both not-found exceptions derive from IOException, so testing
            // IOException first would map them to SyncFileLocked.
            if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                return SyncError.PathNotFound;
            if (ex is UnauthorizedAccessException)
                return SyncError.UserBlocked;
            if (ex is IOException)
                return SyncError.SyncFileLocked;
            if (ex is SyncException)
                return SyncError.RemoteException;
            return SyncError.Unknown;
        }

        /// <summary>
        /// Used in the failure log line; prints an empty string when no compare event is set.
        /// </summary>
        public override string ToString() => $"{CompareEvent?.Event}";
    }

    public class SyncHandleEventArgs : EventArgs
    {
        public ICompareEvent Event { get; private set; }
        public SyncHandleResult Code { get; private set; }

        /// <summary>
        /// Success is the default code; OnStart uses it because no result exists yet.
        /// </summary>
        public static SyncHandleEventArgs GetEventArgs(ICompareEvent pEvent) => new SyncHandleEventArgs { Event = pEvent, Code = SyncHandleResult.Success };

        public static SyncHandleEventArgs GetEventArgs(ICompareEvent pEvent, SyncHandleResult pCode) => new SyncHandleEventArgs { Event = pEvent, Code = pCode };
    }

    public class SyncHandleErrorEventArgs : EventArgs
    {
        public SyncHandleErrorEventArgs(SoldeLor.DB.Models.Event pFailedEvent, SyncError pError)
        {
            FailedEvent = pFailedEvent;
            Error = pError;
        }

        public SoldeLor.DB.Models.Event FailedEvent { get; }
        public SyncError Error { get; }
    }

    public class SyncHandleSpecialExceptionEventArgs : EventArgs
    {
        public SyncHandleSpecialExceptionEventArgs(ICompareEvent pEvent, Exception pException)
        {
            Event = pEvent;
            Exception = pException;
        }

        public ICompareEvent Event { get; }
        public Exception Exception { get; }
    }

    /// <summary>
    /// Local and remote nodes are added and looked up separately, by path and by file or directory
    /// kind.
    /// </summary>
    public interface ISyncNodeCache
    {
        int Count { get; }
        void AddLocal(INodeInfo node);
        void AddRemote(INodeInfo node);
        void AddLocalRange(System.Collections.Generic.IEnumerable<INodeInfo> nodes);
        void AddRemoteRange(System.Collections.Generic.IEnumerable<INodeInfo> nodes);
        IFileNode GetLocalFile(IO.Path.IPath path);
        IDirectoryNode GetLocalDirectory(IO.Path.IPath path);
        IFileNode GetRemoteFile(IO.Path.IPath path);
        IDirectoryNode GetRemoteDirectory(IO.Path.IPath path);
    }

    public interface IDirectorySyncHandleAction : ISyncHandleAction { }

    public interface IFileSyncHandleAction : ISyncHandleAction { }

    public interface ISyncInfoHandler : ISyncInfoReceiver, ISyncInfoHandlerNotifier { }

    public class EtaAndProgressionArgsEventArgs : EventArgs
    {
        public EtaAndProgressionArgsEventArgs(TimeSpan pEta, double pProgression)
        {
            ETA = pEta;
            Progression = pProgression;
        }

        public TimeSpan ETA { get; }
        public double Progression { get; }
    }
}
