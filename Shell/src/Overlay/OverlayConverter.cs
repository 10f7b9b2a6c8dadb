using SoldeLor.Syncing;

namespace Shell.Overlay
{
    public static class OverlayConverter
    {
        /// <summary>
        /// The overlay for a workspace's sync status: states that need the user become Error,
        /// lost connections Disconnected and a missing access Locked.
        /// </summary>
        public static Overlay Get(SyncState pSyncStatus)
        {
            switch (pSyncStatus)
            {
                case SyncState.InSync:
                    return Overlay.InSync;
                case SyncState.Syncing:
                case SyncState.LookingForChanges:
                    return Overlay.Syncing;
                case SyncState.NotInSync:
                    return Overlay.WaitingForSync;
                case SyncState.NoConnection:
                case SyncState.UserDisconnected:
                    return Overlay.Disconnected;
                case SyncState.NoAccess:
                    return Overlay.Locked;
                default:
                    return Overlay.Error;
            }
        }
    }
}
