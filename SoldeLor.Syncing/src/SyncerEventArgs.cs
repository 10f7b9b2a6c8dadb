using System;
using Logging;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Contain the event arguments for the Syncer when resolving conflicts
    /// </summary>
    public class SyncerEventArgs : EventArgs
    {
        /// <summary>
        /// The sync information raised while resolving conflicts.
        /// </summary>
        public SyncInfo Info { get; private set; }
        
        public SyncerEventArgs(SyncInfo info)
        {
            Info = info;
        }
    }
}
