/*
 * Enumerations used by SyncReport: SyncResult lists the possible outcomes of a sync, and SyncType
 * tells a full sync from a path sync.
 */
namespace SoldeLor.Syncing
{
    public enum SyncResult
    {
        Success,
        PathsSkipped,
        PathsFailed,
        FatalError,
        Cancelled,
        NoConnection,
        SyncNotAllowedByLocal,
        SyncNotAllowedByRemote,
        ComparisonFailed,
        SyncReportFailed,
        SyncRequestFailed,
        SyncNotRequired
    }

    public enum SyncType
    {
        FullSync,
        PathSync
    }
}
