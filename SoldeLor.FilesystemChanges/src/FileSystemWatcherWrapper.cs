using System;
using Logging;
using System.Linq;
using ErrorHandling;
using IO.Path;
using IO.filesystem.Watcher;
using SoldeLor.Cancellation;
using SoldeLor.Client.Replica;
using SoldeLor.Replica;
using IO;

namespace SoldeLor.FilesystemChanges
{
    public interface IFileSystemWatcherWrapper : ICancellable, IDisposable
    {        
        bool IsRunning { get; }
        string WorkspaceName { get; }
        /// <summary>
        /// Should be called at least once periodically by the client app, this event
        /// indicates a good moment to execute syncs as the watcher doesn't run sync operations.
        /// </summary>
        event EventHandler SyncRequired;
        event EventHandler<FSChangeEventArgs> PathsChanged;
        event EventHandler<ErrorEventArgs> Error;

        bool Start();
        bool Pauze();
        bool Stop();
        bool Flush();

        IFilesystemWatcher GetFilesystemWatcher();
    }

    /// <summary>
    /// Base for watchers of one local replica. Subclasses supply the concrete watcher through
    /// GetWatcher. This class routes the watcher's events and, while a cancellation is not Idle,
    /// stores path changes in the database so the next Start can replay them.
    /// </summary>
    public abstract class FileSystemWatcherWrapper : Cancellable, IFileSystemWatcherWrapper
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(FileSystemWatcherWrapper));
        /// <summary>
        /// Wether or not the watcher is currently running
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// The filesystem watcher, this class isn't very usefull without one.
        /// </summary>
        protected IFilesystemWatcher _watcher;
        /// <summary>
        /// The local vault that belongs to this watcher
        /// </summary>
        protected IClientLocalReplica _localReplica;

        public string WorkspaceName => _localReplica.WorkspaceName;

        protected FilesystemEventDispatcher _dispatcher;
        private IUnhandledFileSystemEvents _unhandledFileSystemEvents;
        private bool disposed;
        /// <summary>
        /// Whether the watcher is initialized
        /// </summary>
        private bool initialized;
        private readonly int buffer;
        private readonly double delayInSeconds;
        /// <summary>
        /// Creates a new FileSystemWatcherWrapper that will watch a local vault, always call Initialize after construction
        /// </summary>
        /// <param name="pLocalReplica">The vault to watch</param>
        public FileSystemWatcherWrapper(IClientLocalReplica pLocalReplica, double pDelayInSeconds) 
        {
            _localReplica = pLocalReplica;
            delayInSeconds = pDelayInSeconds;
        }

        public FileSystemWatcherWrapper(IClientLocalReplica pLocalReplica, double pDelayInSeconds
            , int pBuffer) 
        {
            _localReplica = pLocalReplica;
            buffer = pBuffer;
            delayInSeconds = pDelayInSeconds;
        }
        /// <summary>
        /// Initializes the watcher and binds the events to custom events, this is required before running the watcher
        /// </summary>
        public bool Initialize()
        {
            try
            {
                // Repeated calls return true without rebinding, so each handler is attached only
                // once.
                if (initialized)
                {
                    return true;
                }
                // The replica's DbInfo must be an ISqlLiteInfo; otherwise the cast gives null and
                // that is what the store receives.
                _unhandledFileSystemEvents = new UnhandledFileSystemEvents((_localReplica.DbInfo as global::DB.Data.Connection.ISqlLiteInfo));
                _watcher = GetWatcher(_localReplica.WorkspaceName, _localReplica.Root.Path, buffer);
                _dispatcher = new FilesystemEventDispatcher(_watcher, delayInSeconds);
                _dispatcher.Started += (object o, EventArgs e)
                    => log.Info("Started FSWatcher for [" + _localReplica.WorkspaceName + "] on " + _localReplica.Root.Path + Environment.NewLine);

                // Changes reach OnPathsChanged through the dispatcher, which was built with
                // delayInSeconds, not straight from the watcher.
                _dispatcher.PathsChanged += (object o, FSChangeEventArgs e)
                    => this.OnPathsChanged(o, e);

                _watcher.Started += (object o, EventArgs e)
                    => this.OnStarted(o, e);
                _watcher.Pauzed += (object o, EventArgs e)
                    => this.OnPauzed(o, e);
                _watcher.Stopped += (object o, EventArgs e)
                    => this.OnStopped(o, e);
                _watcher.Error += (object o, ErrorEventArgs e)
                    => this.OnError(o, e);
                // This is set only after every handler is bound. A failure above leaves it false,
                // so a later call builds everything again.
                initialized = true;
                return true;
            }
            catch (Exception e)
            {                
                log.Error("Could not INITIALIZE FileSystemWatcher for vault [" + _localReplica.WorkspaceName + "]: " + e.Message);                
                // What was built before the failure is released; a later call builds it anew.
                this._dispatcher?.Dispose();
                this._watcher?.Dispose();
                this._unhandledFileSystemEvents?.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Start the watcher, it will continuously watch for changes as long as it's running and will nofity registered parties of any changes.
        /// <remarks> The watcher itself doesn't run any actual syncs, it just monitors the filesystem and notifies other classes </remarks>
        /// </summary>
        public bool Start()
        {
            try
            {
                if (!initialized)
                    throw new InvalidOperationException("Object not initialized call \"void Initialize()\"");
                // Stored events are replayed before the watcher starts, so they reach PathsChanged
                // ahead of any new change.
                this.SendUnhandledFilesystemEvents();
            }catch(Exception e)
            {
                log.Error("Could not replay the stored FileSystem events for vault [" + _localReplica.WorkspaceName + "]: " + e.Message);
                // Without Initialize there is no watcher to start.
                if (!initialized)
                    return false;
            }
            try
            {                
                _watcher.Start();
            }
            catch (Exception e)
            {
                log.Error("Could not START FileSystemWatcher for vault [" + _localReplica.WorkspaceName + "]: " + e.Message);
                return false;
            }
            // This becomes true only when _watcher.Start() returned without throwing; a failed
            // start leaves it as it was.
            IsRunning = true;
            return true;
        }

        private void SendUnhandledFilesystemEvents()
        {
            // Stored paths are relative and are rebuilt against the replica. The rename-candidate
            // flag and node type are carried over.
            var unhandledEvents = this._unhandledFileSystemEvents.ClearAllFileSystemEvents().Select(c => new FilesystemEvent(_localReplica.GetIPathFromRelativePath(c.Path), c.GetEventType())
            {
                IsRenameCandidate = c.IsRenameCandidate,
                NodeType = c.GetNodeType()
            }).ToList<IFilesystemEvent>();
            // This is raised directly rather than through OnPathsChanged, so replayed events are
            // not stored again, whatever the cancellation state. Nothing stored, nothing raised.
            // If a listener throws, the cleared events are stored again for the next Start.
            if (unhandledEvents.Count > 0)
            {
                try
                {
                    this.PathsChanged?.Invoke(this, new FSChangeEventArgs(unhandledEvents));
                }
                catch (Exception)
                {
                    this._unhandledFileSystemEvents.Create(unhandledEvents);
                    throw;
                }
            }
        }

        /// <summary>
        /// Pauze the watcher
        /// </summary>
        public bool Pauze()
        {
            try
            {
                if (!initialized)
                    throw new InvalidOperationException("Object not initialized call \"void Initialize()\"");
                _watcher.Pauze();
            }
            catch (Exception e)
            {
                log.Error("Could not PAUZE FileSystemWatcher for vault [" + _localReplica.WorkspaceName + "]: " + e.Message);
                return false;
            }
            // Pause and Stop both clear IsRunning, but only when the watcher call succeeded.
            IsRunning = false;
            return true;
        }
        /// <summary>
        /// Stop the watcher
        /// </summary>
        public bool Stop()
        {
            try
            {
                if (!initialized)
                    throw new InvalidOperationException("Object not initialized call \"void Initialize()\"");
                _watcher.Stop();
            }
            catch (Exception e)
            {
              log.Error("Could not STOP FileSystemWatcher for vault [" + _localReplica.WorkspaceName + "]: " + e.Message);                
              return false;
            }
            IsRunning = false;
            return true;
        }

        public bool Flush()
        {
            try
            {
                if (!initialized)
                    throw new InvalidOperationException("Not initialized call \"void Initialize()\"");
                // The watcher is flushed first so that what it still holds reaches the dispatcher
                // before the dispatcher itself is flushed.
                this._watcher.Flush();
                this._dispatcher.Flush();
                return true;
            }catch(Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Indicates that the watcher has started
        /// </summary>
        public event EventHandler Started;
        protected virtual void OnStarted(object o, EventArgs e)
        {
            this.Started?.Invoke(o, e);
        }
        /// <summary>
        /// Indicates that the watcher has been paused
        /// </summary>
        public event EventHandler Pauzed;
        protected virtual void OnPauzed(object o, EventArgs e)
        {
            this.Pauzed?.Invoke(o, e);
        }
        /// <summary>
        /// Indicates that the watcher has been stopped
        /// </summary>
        public event EventHandler Stopped;

        /// <summary>
        /// Should be called at least once periodically by the client app, this event
        /// indicates a good moment to execute syncs as the watcher doesn't run sync operations.
        /// </summary>
        public event EventHandler SyncRequired;
        protected virtual void OnStopped(object o, EventArgs e)
        {
            this.Stopped?.Invoke(o, e);
        }
        /// <summary>
        /// Indicates that the watcher has encountered an error
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;
        protected virtual void OnError(object o, ErrorEventArgs e)
        {
            this.Error?.Invoke(o, e);
        }
        /// <summary>
        /// Indicates that some changes where detected on the watchers vault,
        /// please note that not all registered changes mean that the list of files in the vault
        /// is altered, changing the attributes of a file, or even opening a files are examples of
        /// when PathsChanged will fire, therefore mention 'registered changes' instead of 'changes' 
        /// </summary>
        public event EventHandler<FSChangeEventArgs> PathsChanged;
        protected virtual void OnPathsChanged(object o, FSChangeEventArgs e)
        {
            // Any state other than Idle stores the batch instead of raising it. Those events come
            // back on the next Start.
            if (this.Status != CancellationState.Idle)
            {
                // The batch is copied into a list before it is written to the database.
                var changes = e.Changes.Select(ev => ev);
                this._unhandledFileSystemEvents.Create(changes.ToList());
            }
            else {
                // The sender passed on is the original one, not this wrapper.
                this.PathsChanged?.Invoke(o, e);
            }
        }
        /// <summary>
        /// Finalizer that disposes the filesystem watcher, and therefor also kills it. This causes the watcher to
        /// stop watching all related filesystem events. Will run after the object has been disposed
        /// </summary>
        ~FileSystemWatcherWrapper()
        {
            // Passing false keeps the finalizer from disposing the watcher, dispatcher and store.
            this.Dispose(false);
        }

        protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
        {
            try
            {
                // Confirm runs in finally, so the cancellation is confirmed even when the
                // dispatcher throws, and the exception still propagates.
                this._dispatcher.Cancel(info);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                confirmCancel.Confirm();
            }
        }

        /// <summary>
        /// The Invoke* helpers use this wrapper as sender, while the On* handlers forward the
        /// watcher's sender.
        /// </summary>
        protected void InvokeStarted()
        {
            this.Started?.Invoke(this, new EventArgs());
        }

        protected void InvokePauze()
        {
            this.Pauzed?.Invoke(this, new EventArgs());
        }

        protected void InvokeStop()
        {
            this.Stopped?.Invoke(this, new EventArgs());
        }

        protected void InvokeNotifyPathsChanged(FSChangeEventArgs e)
        {
            this.PathsChanged?.Invoke(this, e);
        }

        protected void InvokeSyncRequired()
        {
            this.SyncRequired?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Performs the actual disposing, can be triggered indirectly by either
        /// calling Dispose() or by the garbage collector finalizing this object 
        /// as a result of not being referenced any more
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Later calls return early, so members are disposed at most once.
            if (this.disposed)
                return;
            // Members are released only on an explicit Dispose, never from the finalizer.
            // Members are null when Initialize never succeeded.
            if (disposing)
            {
                this._watcher?.Dispose();
                this._dispatcher?.Dispose();
                this._unhandledFileSystemEvents?.Dispose();
            }
            this.disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// This is called once from Initialize with the workspace name, root path and buffer.
        /// </summary>
        protected abstract IFilesystemWatcher GetWatcher(string name, IPath rootPath, int buffer);

        public IFilesystemWatcher GetFilesystemWatcher()
        {
            return this._watcher;
        }
    }
}
