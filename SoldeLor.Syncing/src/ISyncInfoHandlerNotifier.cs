/*
 * Contract for receiving sync progress updates: an ETA as a TimeSpan and the current SyncState.
 */
using System;

namespace SoldeLor.Syncing
{
    public interface ISyncInfoHandlerNotifier
    {
        void UpdateEta(TimeSpan eta);
        void UpdateSyncState(SyncState state);
    }
}
