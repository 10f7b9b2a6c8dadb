/*
 * Sync statuses with implicit values from ActionRequired as 0 to QuotaExceeded as 12, so
 * reordering members changes their integers.
 */
namespace SoldeLor.Syncing
{
    public enum SyncState
    {
        ActionRequired,
        InSync,
        LookingForChanges,
        LowLocalDiskSpace,
        NoAccess,
        NoConnection,
        NotInSync,
        NotPaid,
        Syncing,
        UnableToSync,
        UserActionRequired,
        UserDisconnected,
        QuotaExceeded
    }
}
