using ErrorHandling;
using System;

namespace IO.filesystem.Locking
{
    public interface ILockedPath
    {
        /// <summary>
        /// Raised when the lock for a item is expired
        /// </summary>
        event EventHandler LockExpired;

        /// <summary>
        /// The time the lock expires
        /// </summary>
        DateTime ExpiryDateTime { get; }
        /// <summary>
        /// Settable, so the locked path can be changed after the object is created.
        /// </summary>
        Path.IPath Path { get; set; }
        bool IsLocked { get; }
        string LockLocationID { get; }
        NodeType NodeType { get; }
        string OwnerName { get; }
        string WorkspaceName { get; set; }

        /// <summary>
        /// Extends the <see cref="ExpiryDateTime"/>, the new date should be greater after the current <see cref="ExpiryDateTime"/>.
        /// </summary>
        /// <param name="pExpiryDateTime"></param>
        void ExtendLockExpiry(DateTime pExpiryDateTime);

        /// <summary>
        /// Locks the <see cref="ILockedPath"/> when it is not locked.
        /// </summary>
        void Lock();

        /// <summary>
        /// Unlocks the <see cref="ILockedPath"/> when it is locked.
        /// </summary>
        void Unlock();
    }
}
