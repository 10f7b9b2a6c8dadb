using ErrorHandling;

namespace IO.filesystem.Locking
{
    /// <summary>
    /// Represents a path locker that can lock and unlock the given <see cref="Path"/>.
    /// </summary>
    public interface IPathLocker
    {
        /// <summary>
        /// The <see cref="Path"/> to lock.
        /// </summary>
        Path.IPath Path { get; }

        /// <summary>
        /// Lock the current <see cref="Path"/>.
        /// </summary>
        void Lock();

        /// <summary>
        /// Unlock the current <see cref="Path"/>
        /// </summary>
        void Unlock();
    }
}
