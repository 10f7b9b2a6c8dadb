/*
 * Supplies the Windows watcher to the shared FileSystemWatcherWrapper logic: the base class calls
 * GetWatcher to obtain a WindowsFilesystemWatcher, and the constructors pass the replica, delay
 * and optional buffer size straight through to the base. Disposal is guarded so that the base
 * cleanup runs once through this override.
 */
using System;

using Logging;

using SoldeLor.Client.Replica;

using IO.filesystem.Watcher;
using IO.filesystem.windows.Watcher;
using IO.Path;

namespace SoldeLor.FilesystemChanges.Windows
{
    public class WindowsFileSystemWatcherWrapper : FileSystemWatcherWrapper
    {
        // Create a logger for use in this class
        private static readonly ILog log = LogManager.GetClassLogger(typeof(WindowsFileSystemWatcherWrapper));

        private bool disposed = false;

        /// <summary>
        /// Passes false, following the dispose pattern, to mark a call from the finalizer rather
        /// than from Dispose.
        /// </summary>
        ~WindowsFileSystemWatcherWrapper()
        {
            Dispose(false);
        }

        public WindowsFileSystemWatcherWrapper(IClientLocalReplica pLocalReplica, double pDelayInSeconds) : base(pLocalReplica, pDelayInSeconds)
        {

        }

        /// <summary>
        /// pBuffer is the watcher's internal buffer size in bytes.
        /// </summary>
        public WindowsFileSystemWatcherWrapper(IClientLocalReplica pLocalReplica, double pDelayInSeconds, int pBuffer) : base(pLocalReplica, pDelayInSeconds, pBuffer)
        {

        }

        protected override void Dispose(Boolean disposing)
        {
            // A second call, such as an explicit Dispose followed by finalization, returns here,
            // so base.Dispose is reached only once through this override.
            if (disposed)
                return;

            disposed = true;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Factory hook; each call builds a new watcher from the name, root path and buffer it is
        /// given.
        /// </summary>
        protected override IFilesystemWatcher GetWatcher(String name, IPath rootPath, Int32 buffer)
        {
            return new WindowsFilesystemWatcher(name: name, rootPath: rootPath, buffer: buffer);
        }


    }
}
