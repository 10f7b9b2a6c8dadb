/*
 * Turns OS change notifications for one root folder into FilesystemEvent values raised through
 * PathsChanged, and reports failures through Error. Start builds a FileSystemWatcher through
 * Setup, which retries on failure, then attaches the handlers; Pauze, Stop and Dispose all go
 * through TearDown, which detaches them and releases the instance. Each handler drops names
 * containing ':' on Windows, passes the full path through ExpandShortPathName, makes it relative
 * to the root and builds a new WindowsPath from it. Renames are sorted by name pattern into a sync
 * rename, an Explorer refresh only, or a RenameNew and RenameDelete pair.
 */
using ErrorHandling;
using IO.filesystem.windows.Path;
using IO.Path;
using System;
using System.IO;
using System.Threading;
using static ErrorHandling.ErrorManager;
using IO.filesystem.windows.Explorer;
using IO.filesystem.Watcher;

namespace IO.filesystem.windows.Watcher
{
    public class WindowsFilesystemWatcher : IFilesystemWatcher, IDisposable
    {
        private static readonly Logging.ILog log = Logging.LogManager.GetClassLogger(typeof(WindowsFilesystemWatcher));

        /// <summary>
        /// Passed to FileSystemWatcher.InternalBufferSize on every Setup. A buffer too small for a
        /// burst of changes ends in the Error event and HandleError.
        /// </summary>
        private readonly int buffer;
        private bool disposed;
        private readonly IPath rootPath;

        private FileSystemWatcher filesystemWatcher;

        public event EventHandler Started;
        public event EventHandler Pauzed;
        public event EventHandler Stopped;
        public event EventHandler<ErrorHandling.ErrorEventArgs> Error;
        public event EventHandler<FSChangeEventArgs> PathsChanged;

        public string Name { get; private set; }
        /// <summary>
        /// Setup stops retrying when its counter reaches this value, so with 50 it makes up to 51
        /// attempts.
        /// </summary>
        public int MaxRetriesOnError { get; set; } = 50;

        public WindowsFilesystemWatcher(string name, IPath rootPath, int buffer)
        {
            Name = name;
            this.rootPath = rootPath;
            this.buffer = buffer;
        }

        ~WindowsFilesystemWatcher()
        {
            Dispose(false);
        }
     
        /// <summary>
        /// Retries by recursion: on failure it waits 100 + retries * 50 ms and calls itself with
        /// retries + 1. With the default of 50, waits run from 100 ms up to 2550 ms, about 66 s in
        /// all, and the last failure is reported and logged without rethrowing. Handlers are not
        /// attached here; Start attaches them after checking the result.
        /// </summary>
        private void Setup(int retries)
        {
            try
            {
                // TearDown unhooks and releases the previous instance before it is replaced.
                TearDown();
                filesystemWatcher = new FileSystemWatcher();

                filesystemWatcher.InternalBufferSize = buffer;
                filesystemWatcher.Path = rootPath.Absolute;
                filesystemWatcher.IncludeSubdirectories = true;
                // Raising is switched on last, so a failure on any earlier property leaves an
                // instance that Start sees as not enabled.
                filesystemWatcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                // On the final attempt the failure is reported and logged, and filesystemWatcher
                // is left null or not enabled, which Start turns into an IOException.
                if (retries == MaxRetriesOnError)
                {
                    ErrorManager.Report(Log.TAG, LogCode.FSW_FailedToStart, string.Format("Enableling windows filesysten watcher failed after {0} tries", MaxRetriesOnError), e);
                    log.Fatal(string.Format("Enableling windows filesysten watcher failed after {0} tries", MaxRetriesOnError), e);
                }
                else
                {
                    log.Debug(string.Format("Enableling windows filesysten watcher failed retry for {0} time(s)", retries), e);
                    Thread.Sleep(100 + (retries * 50));
                    Setup(retries + 1);
                }
            }
        }

        /// <summary>
        /// Does nothing when no instance exists. Any exception during detach or dispose is
        /// swallowed, so callers go on after it.
        /// </summary>
        private void TearDown()
        {
            try
            {
                if (filesystemWatcher != null)
                {
                    filesystemWatcher.Changed -= HandleChanges;
                    filesystemWatcher.Created -= HandleChanges;
                    filesystemWatcher.Deleted -= HandleChanges;
                    filesystemWatcher.Renamed -= HandleRenamed;
                    filesystemWatcher.Error -= HandleError;
                    // The OS watcher is released too, so a paused or stopped watcher reports
                    // nothing and a restart does not leave the old one running.
                    filesystemWatcher.EnableRaisingEvents = false;
                    filesystemWatcher.Dispose();
                    filesystemWatcher = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles Created, Deleted and Changed; renames arrive through HandleRenamed instead.
        /// </summary>
        private void HandleChanges(object sender, FileSystemEventArgs e)
        {
            try
            {
                // e.Name is relative to the watched folder, so a ':' here marks an alternate data
                // stream such as file.txt:Zone.Identifier rather than a drive letter.
                if (PathUtil.IsWindowsFilestreamPath(e.Name)) //Skip filestream data:stream
                {
                    return;
                }

                // The expanded path is used both to build the relative path and to ask whether the
                // node is a directory.
                string expandedFullPath = PathUtil.ExpandShortPathName(e.FullPath); //we need to expand short paths that are keys to the cache
                string expandedRelativePath = PathHelper.GetRelativePath(rootPath.Absolute, expandedFullPath);
                switch (e.ChangeType)
                {
                    case WatcherChangeTypes.Created:
                        SendChange(new FilesystemEvent(WindowsPath.CreateFromRelativePath(rootPath.Absolute, expandedRelativePath), FilesystemEventType.New) { NodeType = GetNodeType(expandedFullPath) });
                        break;
                    case WatcherChangeTypes.Deleted:
                        SendChange(new FilesystemEvent(WindowsPath.CreateFromRelativePath(rootPath.Absolute, expandedRelativePath), FilesystemEventType.Deleted) { NodeType = GetNodeType(expandedFullPath) });
                        break;
                    case WatcherChangeTypes.Changed:
                        SendChange(new FilesystemEvent(WindowsPath.CreateFromRelativePath(rootPath.Absolute, expandedRelativePath), FilesystemEventType.DataUpdated) { NodeType = GetNodeType(expandedFullPath) });
                        break;
                    // Any other change type raises Error through ErrorManager and OnError instead
                    // of sending a PathsChanged event.
                    default:
                        ErrorManager.Report(Log.TAG, LogCode.FileSystemWatcher, "An unknown file action occurred on the file \"" + expandedRelativePath + "\"");
                        OnError((int)LogCode.FileSystemWatcher, "An unknown file action occurred on the file \"" + expandedRelativePath + "\"");
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Report(Log.TAG, LogCode.FileSystemWatcher, "An error occurred on the file \"" + e.Name + "\"", ex);
                OnError((int)LogCode.FileSystemWatcher, "An error occurred on the file \"" + e.Name + "\"", ex);
            }
         }

        /// <summary>
        /// A deleted item can no longer be looked at, so it is reported as a file.
        /// </summary>
        private static NodeType GetNodeType(string fullPath)
        {
            // A path that cannot be read also yields File, because Directory.Exists returns false
            // on errors rather than throwing.
            return System.IO.Directory.Exists(fullPath) ? NodeType.Directory : NodeType.File;
        }

        private void SendChange(FilesystemEvent @event)
        {
            PathsChanged?.Invoke(this, new FSChangeEventArgs(@event));
        }

        #region handlers
        private void HandleRenamed(object sender, RenamedEventArgs e)
        {
            try
            {
                // for some strange reason, the old name can be null sometimes when renaming outside the folder done with Nautilus (GTK) or when backup to the folder is executed
                if (string.IsNullOrEmpty(e.OldName) || string.IsNullOrEmpty(e.Name))
                {
                    // Code 0 is used here, unlike the LogCode value of the other errors, and no
                    // change event is sent for this rename.
                    OnError(0, "Rename Old and/or New name is empty or null");
                    return;
                }

                //Filestream add "zone.identifier". Ignore changes on Streams
                if (PathUtil.IsWindowsFilestreamPath(e.OldName) || PathUtil.IsWindowsFilestreamPath(e.Name))
                {
                    return;
                }

                string expandedFullPath = PathUtil.ExpandShortPathName(e.FullPath); //we need to expand short paths that are keys to the cache
                string expandedOldFullPath = PathUtil.ExpandShortPathName(e.OldFullPath);
                string expandedRelativePath = PathHelper.GetRelativePath(rootPath.Absolute, expandedFullPath);
                string expandedOldRelativePath = PathHelper.GetRelativePath(rootPath.Absolute, expandedOldFullPath);
                // The node type comes from the new path, which exists after the rename, and is
                // reused for both events of the pair.
                NodeType nodeType = GetNodeType(expandedFullPath);
                // Only the new path is reported, as SyncRename.
                if (expandedOldRelativePath.Contains(".unison.tmp") || expandedRelativePath.Contains(".unison.tmp"))
                {
                    // Testing both sides for .unison.tmp catches the sync tool's temporary rename
                    // in either direction; afterwards Explorer is refreshed for the new path.
                    SendChange(new FilesystemEvent(WindowsPath.CreateFromRelativePath(rootPath.Absolute, expandedRelativePath), FilesystemEventType.SyncRename) { NodeType = nodeType });
                    WindowsExplorer.Refresh(expandedFullPath);
                }
                else if (expandedOldFullPath.Contains(".Sync") && expandedOldRelativePath.EndsWith(".sync"))
                {
                    // Both tests are case sensitive, so the old full path needs .Sync somewhere
                    // and the old relative path must end in lower case .sync. In that case no
                    // event is sent at all, and only Explorer is refreshed.
                    WindowsExplorer.Refresh(expandedFullPath);
                }
                else
                {
                    //Rename
                    SendChange(new FilesystemEvent(WindowsPath.CreateFromRelativePath(rootPath.Absolute, expandedRelativePath), FilesystemEventType.RenameNew, true) { NodeType = nodeType });
                    // RenameNew is sent before RenameDelete, so subscribers receive them as two
                    // separate PathsChanged calls in that order.
                    SendChange(new FilesystemEvent(WindowsPath.CreateFromRelativePath(rootPath.Absolute, expandedOldRelativePath), FilesystemEventType.RenameDelete, true) { NodeType = nodeType });
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Report(Log.TAG, LogCode.FileSystemWatcher, "Error occurred while detecting renamed file.", ex);
                OnError((int)LogCode.FileSystemWatcher, "Error occurred while detecting renamed file.");
            }
        }

        private void HandleError(object sender, System.IO.ErrorEventArgs e)
        {
            // Buffer overflow and every other watcher failure arrive here and are reported under
            // the same FSW_BufferOverflow code. The watcher is not restarted here.
            ErrorManager.Report(Log.TAG, LogCode.FSW_BufferOverflow, "An error occurred in the FileSystemWatcher. Probably just too many files changed. A fullSync will be scheduled.", e.GetException());
            OnError((int)LogCode.FSW_BufferOverflow, "An error occurred in the FileSystemWatcher. Probably just too many files changed. A fullSync will be scheduled.");
        }
        #endregion

        #region publicapi
        /// <summary>
        /// Setup does not throw after exhausting its retries; Start then throws, so a watcher that
        /// does not watch is never reported as started.
        /// </summary>
        public void Start()
        {
            // Starting a running watcher again first tears down the old instance, so handlers are
            // never attached twice.
            TearDown();

            Setup(0);
            // After the last failed attempt, Setup leaves either null or an instance whose
            // properties were not all set. Both cases throw here, and Started is not raised.
            if (filesystemWatcher == null || !filesystemWatcher.EnableRaisingEvents)
            {
                throw new IOException("The filesystem watcher could not be started on " + rootPath.Absolute);
            }

            // Handlers are attached only after the check, so a failed start leaves no handler on a
            // half built instance.
            filesystemWatcher.Changed += HandleChanges;
            filesystemWatcher.Created += HandleChanges;
            filesystemWatcher.Deleted += HandleChanges;
            filesystemWatcher.Renamed += HandleRenamed;
            filesystemWatcher.Error += HandleError;

            Started?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Pausing and stopping unhook the handlers and release the watcher instance; Start
        /// creates a new one.
        /// </summary>
        public void Pauze()
        {
            TearDown();
            Pauzed?.Invoke(this, new EventArgs());
        }

        public void Stop()
        {
            TearDown();
            Stopped?.Invoke(this, new EventArgs());
        }
        #endregion

        #region dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The body runs once, and later calls return at once. From the finalizer (disposing false)
        /// only the flag is set, since other managed objects may already be finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                TearDown();
                filesystemWatcher?.Dispose();
                filesystemWatcher = null;
            }

            disposed = true;
        }
        #endregion

        /// <summary>
        /// With no subscriber the call does nothing, so callers that want a record also call
        /// ErrorManager.Report before this.
        /// </summary>
        private void OnError(int code, string message = "", Exception ex = null)
        {
            Error?.Invoke(this, new ErrorHandling.ErrorEventArgs(code, message, ex));
        }

        /// <summary>
        /// Does nothing; events are sent as they arrive, so nothing is buffered to flush.
        /// </summary>
        public void Flush()
        {
        }

    }
}
