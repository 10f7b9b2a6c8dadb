/*
 * Keeps a list of sync jobs in which at most one job waits at a time. Add admits a job only while
 * no queued job is idle, which means all queued jobs report Busy. GetNextSyncJob hands out the
 * first job only once no job is busy. Cancel cancels every job and empties the queue.
 */
using SoldeLor.Cancellation;
using System.Collections.Generic;
using System.Linq;

namespace SoldeLor.Syncing.Scheduling
{
    public class WorkspaceSyncQueue: IWorkspaceSyncQueue
    {
        private const string CALLER = nameof(WorkspaceSyncQueue);
        private List<ISyncJob> _syncs = new List<ISyncJob>();
        public int Count { get => _syncs.Count; }

        public bool AlreadyScheduled() => _syncs.Any(s => !s.Busy);
        

        public bool Add(ISyncJob pSyncJob)
        {
            if (AlreadyScheduled()) { return false; }
            _syncs.Add(pSyncJob);
            return true;
        }

        public bool Remove(ISyncJob pSyncJob) => _syncs.Remove(pSyncJob);
        

        public bool Cancel(string caller,string reason)
        {
            bool anyCancelled = false;
            // Loops over a copy because Remove changes _syncs during the loop. The result is true
            // exactly when the queue held at least one job.
            foreach (var sync in _syncs.ToList())
            {
                anyCancelled = true;
                sync.Cancel(new CancellationInfo(caller, reason));
                Remove(sync);
            }
            return anyCancelled;
        }

        /// <summary>
        /// The waiting job, once no job of the workspace is running.
        /// </summary>
        public ISyncJob GetNextSyncJob() => _syncs.Any(s => s.Busy) ? null : _syncs.FirstOrDefault();
    }
}
