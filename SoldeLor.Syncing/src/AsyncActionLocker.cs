/*
 * Caps how many sync actions run at once through one process-wide instance. Each tracked action
 * gets a block, and once MaxParallelHandlers actions are already tracked, a new one gets a closed
 * block and joins a first-in, first-out queue. Untracking a finished action opens the block of the
 * oldest queued action and then drops the finished entry. Callers wait on the returned block
 * before running and untrack afterwards, so every TrackAction needs a matching UntrackAction or
 * queued actions stay blocked.
 */
using System;
using System.Collections.Concurrent;

namespace SoldeLor.Syncing
{
    public class AsyncActionLocker
    {
        private static readonly object _syncRoot = new object();
        private static AsyncActionLocker _instance = null;
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two first callers from each creating one.
        /// </summary>
        public static AsyncActionLocker Instance
        {
            get
            {
                if(_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if(_instance == null)
                        {
                            _instance = new AsyncActionLocker();
                        }
                    }
                }
                return _instance;
            }
        }
        public int MaxParallelHandlers { get; private set; } = 10;
        private ConcurrentDictionary<Guid, AsyncActionLockerBlock> _trackedActions = new ConcurrentDictionary<Guid, AsyncActionLockerBlock>();
        private ConcurrentQueue<Guid> _waitingActions = new ConcurrentQueue<Guid>();
        private AsyncActionLocker()
        {

        }

       public AsyncActionLockerBlock TrackAction(ISyncHandleAction action)
        {
            // Tracking and untracking take one lock, so the count check, the add and the queueing
            // of a blocked action happen together for each caller.
            lock (_waitingActions)
            {
                if(_trackedActions.ContainsKey(action.UniqueId))
                {
                    throw new ArgumentException("handler " + action.Handler.CompareEvent.Event.EventType.ToString() + ":" + action.Handler.CompareEvent.Event.SyncDirection.ToString() + " path " +  action.Handler.CompareEvent.Event.Path + " already tracked");
                }            
                // The count includes actions still waiting, not only running ones. For example,
                // with 10 actions tracked, an 11th gets a closed block and is queued.
                bool lockEvent = _trackedActions.Count >= MaxParallelHandlers;
                AsyncActionLockerBlock block = new AsyncActionLockerBlock(action.UniqueId, lockEvent);
                _trackedActions.TryAdd(action.UniqueId, block);
                if(lockEvent)
                {
                    _waitingActions.Enqueue(action.UniqueId);
                }
                return block; 
            }
        }

        public void UntrackAction(ISyncHandleAction action)
        {
            lock (_waitingActions)
            {
                if(!_trackedActions.ContainsKey(action.UniqueId))
                {
                    throw new ArgumentException("handler  " + action.Handler.CompareEvent.Event.EventType.ToString() + ":" + action.Handler.CompareEvent.Event.SyncDirection.ToString() + " path " + action.Handler.CompareEvent.Event.Path + " is not tracked");
                }
                // Each finished action releases at most one waiter, in the order the waiters were
                // enqueued.
                if(_waitingActions.Count > 0)
                {
                    if(_waitingActions.TryDequeue(out Guid waitingId))
                    {
                        _trackedActions[waitingId].LiftWait();
                    }
                }
                // The finished action is removed only after releasing a waiter, so the count does not
                // drop while a waiter is freed. Its wait handle is released with it.
                _trackedActions.TryRemove(action.UniqueId, out AsyncActionLockerBlock actionBlock);
                actionBlock?.Dispose();
            }
        }
    }
}
