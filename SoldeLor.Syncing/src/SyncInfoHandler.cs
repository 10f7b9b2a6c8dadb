/*
 * Each update is raised at once as an event on the calling thread; when nothing is subscribed, the
 * update is simply dropped.
 */
using System;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Turns ETA and state updates into events.
    /// </summary>
    public class SyncInfoHandler
        : ISyncInfoHandler, ISyncInfoReceiver, ISyncInfoHandlerNotifier
    {
        public event EventHandler<SyncStatusEventArgs> SyncStatusChanged;
        public event EventHandler<EtaAndProgressionArgsEventArgs> EtaChanged;

        public void UpdateEta(System.TimeSpan eta)
        {
            // Progression is always sent as 0, so listeners learn only the new ETA from this call.
            EtaChanged?.Invoke(this, new EtaAndProgressionArgsEventArgs(eta, 0));
        }

        public void UpdateSyncState(SyncState state)
        {
            SyncStatusChanged?.Invoke(this, new SyncStatusEventArgs(state));
        }
    }
}
