/*
 * Creates a new WindowsLockedPath for each LockedPathInfo, and gives every one the same
 * IFilesystemLocking that was passed to this factory.
 */
using IO.filesystem.Locking;

namespace IO.filesystem.windows.Locking
{
    public class WindowsLockedPathFactory : ILockedPathFactory
    {
        IFilesystemLocking filesystemLocking;

        public WindowsLockedPathFactory(IFilesystemLocking filesystemLocking)
        {
            this.filesystemLocking = filesystemLocking;
        }

        public ILockedPath GetInstance(LockedPathInfo info)
        {
            return new WindowsLockedPath(filesystemLocking, info);
        }
    }
}
