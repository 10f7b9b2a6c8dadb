/*
 * Holds the file open for reading with only read sharing, so others can still read it but cannot
 * open it for writing. It pairs that handle with the filesystem's own path lock, and Unlock
 * releases both.
 */
using System.IO;
using IO.filesystem.Locking;
using IO.Path;

namespace IO.filesystem.windows.Locking
{
    public class FileLocker : IPathLocker
    {
        public IPath Path { get; private set; }
        FileStream _lock;
        IFilesystemLocking filesystemLocking;

        public FileLocker(IPath path, IFilesystemLocking filesystemLocking)
        {
            Path = path;
            this.filesystemLocking = filesystemLocking;
        }

        public void Lock()
        {
            // Open the file for additional sharing by other threads/processes - ReadOnly access
            _lock?.Dispose();
            // FileMode.Open throws when the file is missing, and then LockPath is never reached.
            _lock = new FileStream(Path.Absolute, FileMode.Open, FileAccess.Read, FileShare.Read);
            filesystemLocking.LockPath(Path);
        }

        public void Unlock()
        {
            if (_lock != null)
                _lock.Dispose();

            filesystemLocking.UnlockPath(Path);
        }
    }
}
