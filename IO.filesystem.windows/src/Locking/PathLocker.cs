using System.IO;
using IO.filesystem.Locking;
using IO.Path;

namespace IO.filesystem.windows.Locking
{
    public class PathLocker : IPathLocker
    {
        IPathLocker pathLocker;
        public IPath Path { get; private set; }

        public PathLocker(IFilesystemLocking filesystemLocking, IPath path)
        {
            Path = path;
            // File or directory is decided once, at construction. The locker kind stays fixed if
            // the path later changes type; a path that does not exist gets no locker.
            if (!IO.File.File.Exists(path.Absolute) && !IO.Directory.Directory.Exists(path.Absolute))
            {
                return;
            }
            if (PathHelper.IsFile(path.Absolute))
            {
                pathLocker = new FileLocker(path, filesystemLocking);
            }
            else
            {
                pathLocker = new DirectoryLocker(path);
            }
        }

        public void Lock()
        {
            if (pathLocker == null)
                return;
            pathLocker.Lock();
        }

        public void Unlock()
        {
            if (pathLocker == null)
                return;
            pathLocker.Unlock();
        }
    }
}
