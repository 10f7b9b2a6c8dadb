/*
 * Wraps an AutoResetEvent as a one-pass gate for one tracked action. A block created unlocked
 * starts signalled, so its first Wait returns at once. A locked block makes Wait block until
 * LiftWait signals it.
 */
using SoldeLor.Event;
using System;
using System.Threading;

namespace SoldeLor.Syncing
{
    public  class AsyncActionLockerBlock : IIdentifiable, IDisposable
    {
        private bool _lockHandler;
        private AutoResetEvent _autoResetEvent;

        public Guid UniqueId { get; private set; }

        public AsyncActionLockerBlock(Guid guid, bool lockHandler)
        {
            UniqueId = guid;
            _lockHandler = lockHandler;
            _autoResetEvent = new AutoResetEvent(!_lockHandler);

        }

        public void Wait()
        {
            _autoResetEvent.WaitOne();
        }

        public void LiftWait()
        {
            _lockHandler = false;
            _autoResetEvent.Set();
        }

        public void Dispose() => _autoResetEvent.Dispose();
    }
}
