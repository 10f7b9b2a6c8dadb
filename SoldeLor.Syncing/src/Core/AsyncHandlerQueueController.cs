/*
 * Shared registry of per-sync-job queues that runs each added action on the thread pool, gated by
 * that job's semaphore so at most MaxParallel actions execute at once. Callers create the queue,
 * mark it started, add actions and poll ExecutionStopped; StopQueue blocks further additions and
 * RemoveQueue drops the record. Pending counts actions added but not yet finished, so a follow-up
 * added from inside an action's Execute increments it before that action's own decrement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Logging;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Runs the actions of each sync job in parallel, at most MaxParallel at once. An action that
    /// completes queues its linked follow-ups; the job's execution has stopped when no action is
    /// queued or running, or when it was stopped or cancelled.
    /// </summary>
    public class AsyncHandlerQueueController
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(AsyncHandlerQueueController));

        public static AsyncHandlerQueueController Instance { get; } = new AsyncHandlerQueueController();

        /// <summary>
        /// Read only in CreateQueueForSync, so a change affects only queues created afterwards.
        /// </summary>
        public int MaxParallel { get; set; } = 10;

        private class SyncQueue
        {
            public Queue<ISyncHandler> Handlers;
            public CancellationToken Token;
            public SemaphoreSlim Slots;
            public int Pending;
            public bool Started;
            public bool Stopped;
        }

        private readonly ConcurrentDictionary<Guid, SyncQueue> queues = new ConcurrentDictionary<Guid, SyncQueue>();

        public void CreateQueueForSync(Guid pSyncId, Queue<ISyncHandler> pHandlers, CancellationToken pToken)
        {
            // Assigning through the indexer replaces any record already stored under the same id.
            queues[pSyncId] = new SyncQueue { Handlers = pHandlers, Token = pToken, Slots = new SemaphoreSlim(MaxParallel) };
        }

        public void StartQueue(Guid pSyncId)
        {
            if (queues.TryGetValue(pSyncId, out var queue))
                queue.Started = true;
        }

        public void AddAction(Guid pSyncId, ISyncHandleAction pAction) => AddAction(pSyncId, pAction, null);

        public void AddAction(Guid pSyncId, ISyncHandleAction pAction, ISyncHandleAction pCallingAction)
        {
            // An unknown or stopped id drops the action without touching Pending.
            if (!queues.TryGetValue(pSyncId, out var queue) || queue.Stopped)
                return;
            Interlocked.Increment(ref queue.Pending);
            Task.Run(() =>
            {
                try
                {
                    // Once the token is cancelled Wait throws, so actions still waiting for a slot
                    // are skipped; the catch below swallows that and the finally still decrements
                    // Pending.
                    queue.Slots.Wait(queue.Token);
                    try
                    {
                        if (pCallingAction == null)
                            pAction.Execute();
                        else
                            pAction.Execute(pCallingAction);
                    }
                    finally
                    {
                        queue.Slots.Release();
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception e)
                {
                    log.Error("Action failed", e);
                }
                finally
                {
                    Interlocked.Decrement(ref queue.Pending);
                }
            });
        }

        public bool ExecutionStopped(Guid pSyncId)
        {
            if (!queues.TryGetValue(pSyncId, out var queue))
                return true;
            // Pending 0 counts as done only after StartQueue, so a check made before the first
            // AddAction does not end the job; an unknown id counts as stopped.
            return queue.Stopped || queue.Token.IsCancellationRequested || (queue.Started && Volatile.Read(ref queue.Pending) == 0);
        }

        public void StopQueue(Guid pSyncId)
        {
            if (queues.TryGetValue(pSyncId, out var queue))
                queue.Stopped = true;
        }

        public void RemoveQueue(Guid pSyncId) => queues.TryRemove(pSyncId, out _);
    }
}
