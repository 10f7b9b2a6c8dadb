using System.IO;
using IO.filesystem.Locking;
using IO.Path;

namespace IO.filesystem.windows.Locking
{
    public class PathLocker : IPathLocker
    {
        IPathLocker lockedPath;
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
                lockedPath = new FileLocker(path, filesystemLocking);
            }
            else
            {
                lockedPath = new DirectoryLocker(path);
            }
        }

        public void Lock()
        {
            if (lockedPath == null)
                return;
            lockedPath.Lock();
        }

        public void Unlock()
        {
            if (lockedPath == null)
                return;
            lockedPath.Unlock();
        }
    }
}
