using System;
using System.Collections.Generic;

namespace Utils.Delay
{
    /// <summary>
    /// One batch of queued changes, in the order they were added.
    /// </summary>
    public class DelayedQueueChangedEventArgs<T> : EventArgs
    {
        public List<T> Changes { get; }

        public DelayedQueueChangedEventArgs(List<T> changes)
        {
            Changes = changes;
        }
    }
}
