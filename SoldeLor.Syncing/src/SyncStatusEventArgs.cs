/*
 * Event data carrying a sync state, set once at construction.
 */
using System;

namespace SoldeLor.Syncing
{
    public class SyncStatusEventArgs : EventArgs
    {
        public SyncState State { get; private set; }

        public SyncStatusEventArgs(SyncState state)
        {
            State = state;
        }
    }
}
