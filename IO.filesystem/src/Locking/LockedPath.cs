using ErrorHandling;
using System;
using System.Threading;

namespace IO.filesystem.Locking
{
    /// <summary>
    /// A lock on one path that raises LockExpired when its expiry time is reached.
    /// </summary>
    public abstract class LockedPath : ILockedPath
    {
        #region Fields

        protected IPathLocker pathLocker;
        protected Timer expiryTimer;
        protected string LocalLocationID;

        #endregion Fields

        #region Constructor

        public LockedPath(LockedPathInfo info)
        {
            WorkspaceName = info.WorkspaceName;
            Path = info.Path;
            ExpiryDateTime = info.ExpiryDateTime;
            NodeType = info.NodeType;
            LockLocationID = info.LockLocationID;
            LocalLocationID = info.LocalLocationID;
            OwnerName = info.OwnerName;
        }

        #endregion Constructor

        #region Properties

        public string WorkspaceName { get; set; }
        public Path.IPath Path { get; set; } 
        public string LockLocationID { get; protected set; }
        public string OwnerName { get; protected set; }
        public DateTime ExpiryDateTime { get; protected set; }
        public NodeType NodeType { get; protected set; }
        public bool IsLocked { get; protected set; }

        #endregion Properties

        #region Events

        public event EventHandler LockExpired;

        #endregion Events

        #region Public

        public abstract void Lock();

        /// <summary>
        /// Unlocks the <see cref="ILockedPath"/> when it is locked.
        /// </summary>
        public abstract void Unlock();

        /// <summary>
        /// The timer is restarted from the new time; an earlier or past time makes it fire at once.
        /// </summary>
        public void ExtendLockExpiry(DateTime pExpiryDateTime)
        {
            ExpiryDateTime = pExpiryDateTime;
            StartExpiryTimer();
        }

        #endregion Public

        #region Protected

        protected void StartExpiryTimer()
        {
            // Any previous timer is disposed first, so only one expiry timer is live.
            StopExpiryTimer();
            // The due time is clamped to zero when the expiry has already passed, and to
            // int.MaxValue ms (about 24.8 days) beyond that; the callback then starts the timer
            // again. An expiry 90 seconds away gives 90000 ms.
            int dueTime = (int)Math.Max(0, Math.Min(int.MaxValue, (ExpiryDateTime - DateTime.Now).TotalMilliseconds));
            // Fires only once; Timeout.Infinite disables any repeat.
            expiryTimer = new Timer(ExpiryTimerCallBack, null, dueTime, Timeout.Infinite);
        }

        protected void StopExpiryTimer()
        {
            if (expiryTimer != null)
            {
                expiryTimer.Dispose();
            }
        }

        protected void ExpiryTimerCallBack(object state)
        {
            // A due time cut to int.MaxValue ms ends before the expiry, and the rest is waited
            // again; a timer on time (give or take a millisecond) does not start over.
            if (ExpiryDateTime > DateTime.Now.AddSeconds(1))
            {
                StartExpiryTimer();
                return;
            }
            // Only the event is raised; the lock state is not changed here.
            LockExpired?.Invoke(this, EventArgs.Empty);
        }

        #endregion Protected
    }
}
