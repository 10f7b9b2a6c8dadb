namespace IO.filesystem
{
    /// <summary>
    /// Represents <see cref="IFilesystem"/> locking operations.
    /// </summary>
    public interface IFilesystemLocking
    {
        /// <summary>
        /// Lock and unlock act on the given path.
        /// </summary>
        void LockPath(Path.IPath path);
        void UnlockPath(Path.IPath path);
    }
}
