/*
 * Queue of workspace sync jobs, with count, scheduled check, add, remove, cancel and next-job
 * retrieval.
 */
namespace SoldeLor.Syncing.Scheduling
{
    public interface IWorkspaceSyncQueue
    {
        int Count { get; }
        bool AlreadyScheduled();

        bool Add(ISyncJob pSyncJob);
        bool Remove(ISyncJob pSyncJob);
        bool Cancel(string caller, string reason);

        ISyncJob GetNextSyncJob();
    }
}
