using System;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Turns ETA and state updates into events. Both events are raised with null arguments.
    /// </summary>
    public class SyncInfoHandler
        : ISyncInfoHandler, ISyncInfoReceiver, ISyncInfoHandlerNotifier
    {
        public event EventHandler<SyncStatusEventArgs> SyncStatusChanged;
        public event EventHandler<EtaAndProgressionArgsEventArgs> EtaChanged;

        public void UpdateEta(System.TimeSpan eta)
        {
            // An ETA update raises SyncStatusChanged, not EtaChanged.
            SyncStatusChanged?.Invoke(this,null);
        }

        public void UpdateSyncState(System.TimeSpan eta)
        {
            // A state update raises EtaChanged.
            EtaChanged?.Invoke(this, null);
        }
    }
}
