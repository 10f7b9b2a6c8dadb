using IO.filesystem.Locking;

namespace IO.filesystem.windows.Locking
{
    public class WindowsLockedPath : LockedPath
    {
        IFilesystemLocking filesystemLocking;
        public WindowsLockedPath(IFilesystemLocking filesystemLocking, LockedPathInfo info) : base(info)
        {
            this.filesystemLocking = filesystemLocking;
        }

        /// <summary>
        /// Every lock starts the expiry timer and marks the path locked.
        /// </summary>
        public override void Lock()
        {
            // Don't lock if the file is started by an instance on this client
            // This makes it possible to open a file on so that the content is locked to only be readonly
            if (LockLocationID != LocalLocationID)
            {
                pathLocker?.Unlock();
                pathLocker = new PathLocker(filesystemLocking, Path);
                pathLocker.Lock();
            }
            StartExpiryTimer();
            IsLocked = true;
        }
        public override void Unlock()
        {
            // pathLocker stays null after a local lock, so only the timer is stopped.
            if (pathLocker != null)
            {
                pathLocker.Unlock();
            }
            StopExpiryTimer();
            IsLocked = false;
        }
    }
}
