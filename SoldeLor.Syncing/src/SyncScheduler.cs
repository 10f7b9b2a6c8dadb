/*
 * Keeps one job queue per workspace name and starts the queue's next job when a job is scheduled
 * or finishes. ScheduleSync adds a job built by the derived class's CreateSyncJob unless the queue
 * reports one already scheduled. Cancelling drops a workspace's queue once it is empty.
 * SyncJob_Finished removes the finished job and asks the queue for the next one.
 */
using Logging;
using Logging.Targets;
using SoldeLor.Syncing.Scheduling;
using System.Collections.Concurrent;

namespace SoldeLor.Syncing
{
    public abstract class SyncScheduler<T> : ISyncScheduler<T> where T : ISyncInfo
    {
        protected readonly LogGroup _logger;
        protected readonly ILog _applicationLog;

        protected readonly ConcurrentDictionary<string, IWorkspaceSyncQueue> _currentSyncs = new ConcurrentDictionary<string, IWorkspaceSyncQueue>();

        public SyncScheduler(LogGroup logger)
        {
            _logger = logger;
            _applicationLog = logger.GetLog(LogTargets.ApplicationLog);
        }

        protected abstract ISyncJob CreateSyncJob(T syncInfo);

        public bool ScheduleSync(T syncInfo, string caller, string? reason)
        {
            bool wasAdded = false;

            // The check and the add are made under one lock, so concurrent first calls for the
            // same workspace add one job.
            lock (_currentSyncs)
            {
                if (!_currentSyncs.ContainsKey(syncInfo.WorkspaceName))
                {
                    _currentSyncs.TryAdd(syncInfo.WorkspaceName, new WorkspaceSyncQueue());
                    _currentSyncs[syncInfo.WorkspaceName].Add(CreateSyncJob(syncInfo));
                    wasAdded = true;
                }
                else if (_currentSyncs[syncInfo.WorkspaceName].AlreadyScheduled())
                {
                    // When the queue reports a job already scheduled, the call adds nothing and
                    // returns false without logging.
                    wasAdded = false;
                }
                else
                {
                    _currentSyncs[syncInfo.WorkspaceName].Add(CreateSyncJob(syncInfo));
                    wasAdded = true;
                }
            }

            if (wasAdded)
            {
                reason = string.IsNullOrEmpty(reason) ? "" : "reason: " + reason;
                syncInfo.Logs.GetLog(LogTargets.AllSyncLogTag)?.Info("Sync scheduled by " + caller + " " + reason);
                // Called outside the lock; whether a job actually starts depends on the queue's
                // GetNextSyncJob, and nothing starts when it returns null.
                StartSyncJobIfRequired(syncInfo.WorkspaceName);
            }

            return wasAdded;
        }

        protected void StartSyncJobIfRequired(string pWorkspaceName)
        {
            if (_currentSyncs.ContainsKey(pWorkspaceName))
            {
                ISyncJob? nextSyncJob = _currentSyncs[pWorkspaceName].GetNextSyncJob();
                nextSyncJob?.Start();
            }
        }

        public bool CancelSync(T syncInfo, string caller, string? reason)
        {
            if (_currentSyncs.TryGetValue(syncInfo.WorkspaceName, out IWorkspaceSyncQueue queue))
            {
                reason = string.IsNullOrEmpty(reason) ? "" : "reason: " + reason;
                syncInfo.Logs.GetLog(LogTargets.AllSyncLogTag)?.Info("Start cancelling sync by " + caller + " " + reason);

                var result = queue.Cancel(caller, reason);

                // The queue is dropped once cancellation leaves it empty, so the next ScheduleSync
                // for this workspace creates a fresh one.
                if (queue.Count == 0)
                {
                    IWorkspaceSyncQueue removedQueue;
                    _currentSyncs.TryRemove(syncInfo.WorkspaceName, out removedQueue);
                }

                syncInfo.Logs.GetLog(LogTargets.AllSyncLogTag)?.Info("Sync cancelled by " + caller + " " + reason);

                return result;
            }
            // Returns false without logging when the workspace has no queue.
            return false;
        }

        public void CancelAll(string caller, string? reason)
        {
            reason = string.IsNullOrEmpty(reason) ? "" : "reason: " + reason;

            // ConcurrentDictionary allows entries to be removed while it is being enumerated, so
            // emptied queues are removed during the loop.
            foreach (var currentSync in _currentSyncs)
            {
                // Each workspace gets its own start and end line in the application log, not in
                // the sync's own logs.
                _applicationLog.Info("Start cancelling sync by " + caller + " " + reason);

                currentSync.Value.Cancel(caller, reason);

                if (_currentSyncs[currentSync.Key].Count == 0)
                {
                    IWorkspaceSyncQueue removedQueue;
                    _currentSyncs.TryRemove(currentSync.Key, out removedQueue);
                }

                _applicationLog.Info("Sync cancelled by " + caller + " " + reason);
            }
        }

        /// <summary>
        /// Removes the finished job before asking for the next one, so the queue can hand out the
        /// following job. The start is attempted even when the workspace has no queue, and then it
        /// does nothing.
        /// </summary>
        protected void SyncJob_Finished(object sender, SyncEventArgs e)
        {
            if (_currentSyncs.ContainsKey(e.WorkspaceName))
            {
                _currentSyncs[e.WorkspaceName].Remove(sender as ISyncJob);
            }
            StartSyncJobIfRequired(e.WorkspaceName);
        }
    }
}
