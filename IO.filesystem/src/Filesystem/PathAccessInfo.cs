/*
 * Pairs a path with a read-only flag; ToString shows the path's absolute form and the flag, so a
 * null Path makes it throw.
 */
namespace IO.filesystem.Filesystem
{
    public class PathAccessInfo
    {
        public Path.IPath Path { get; }
        public bool IsReadOnly { get; }

        public PathAccessInfo(Path.IPath pPath, bool pIsReadOnly)
        {
            Path = pPath;
            IsReadOnly = pIsReadOnly;
        }

        public override string ToString()
        {
            return "[" + Path.Absolute + "][ReadOnly: " + IsReadOnly.ToString() + "]";
        }
    }
}
