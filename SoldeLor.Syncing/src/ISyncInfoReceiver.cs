/*
 * Raises events when sync status changes and when ETA or progression changes.
 */
using System;

namespace SoldeLor.Syncing
{
    public interface ISyncInfoReceiver
    {
        event EventHandler<SyncStatusEventArgs> SyncStatusChanged;
        event EventHandler<EtaAndProgressionArgsEventArgs> EtaChanged;
    }
}
