/*
 * Directory locker for the IPathLocker contract that keeps its path, but whose Lock and Unlock do
 * nothing at all.
 */
using IO.filesystem.Locking;
using IO.Path;

namespace IO.filesystem.windows.Locking
{
    public class DirectoryLocker : IPathLocker
    {
        public IPath Path { get; private set; }

        public DirectoryLocker(IPath path)
        {
            Path = path;
        }

        public void Lock()
        {
        }

        public void Unlock()
        {
        }
    }
}
