/*
 * Filters filesystem events and batches them before passing them on. AddChange drops sync temp
 * entries and .sync files under .Sync paths, queues the rest under a lock and calls the base
 * StartTimer. NotifyChanges takes the whole queue in one step, logs which path prefixes it touches
 * and hands the batch to OnChanged. FilesystemEventDispatcher feeds each watcher event in and
 * forwards DelayElapsed batches as its own PathsChanged.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IO.filesystem.Watcher
{
    internal class FSDelayedQueueComponent<T> : Utils.Delay.DelayedQueueComponent<T> where T : IFilesystemEvent
    {
        #region Log 

        private static readonly ILog log = LogManager.GetClassLogger(typeof(FSDelayedQueueComponent<T>));

        #endregion Log 

        #region Methods

        #region Override DelayedQueueComponent<T>

        #region AddChange

        public override void AddChange(T change)
        {
            try
            {
                // This is a case-sensitive substring match anywhere in the relative path, so a
                // folder with that name also drops everything below it.
                if (change.Path.Relative.Contains(".unison.tmp"))
                {
                    return;
                }

                // Both tests must hold. The absolute path contains .Sync somewhere and the
                // relative path ends in .sync, both compared case-sensitively.
                if (change.Path.Absolute.Contains(".Sync") && change.Path.Relative.EndsWith(".sync"))
                {
                    return;
                }
                lock (eventChanges)
                {
                    eventChanges.Add(change);
                }
                lastChangeTimeStamp = DateTime.Now;
                base.StartTimer();
            }
            catch (Exception ex)
            {
                // Any failure, such as a null Path, is logged and that event is dropped from the
                // queue.
                log.Info("Exception happend during addChangedFile, will fullsync");
                log.Error("Exception: ", ex);
            }
        }

        #endregion AddChange

        #region NotifyChanges

        public override void NotifyChanges()
        {
            try
            {
                // A failure to stop the timer is swallowed, so the queue is still drained.
                delayTimer.Enabled = false;
            }
            catch (Exception)
            { }

            List<T> changes;
            lock (eventChanges)
            {
                // Copying and clearing inside one lock hands each event to exactly one batch;
                // events added afterwards wait for the next call.
                changes = new List<T>(eventChanges);
                eventChanges.Clear();
            }

            if (changes.Count > 0)
            {
                // Cuts each absolute path at its first separator, so C:\a\b.txt gives C:. It then
                // joins the distinct prefixes with nothing between them, so two drives print as
                // C:D:. A path with no separator gives IndexOf -1, and Take(-1) yields an empty
                // string.
                string diskInformation = changes.Select(evnt =>
                {
                    int index = evnt.Path.Absolute.IndexOf(System.IO.Path.DirectorySeparatorChar);
                    return new string(evnt.Path.Absolute.Take(index).ToArray());
                }).Distinct().Aggregate((one, two) => one + two);
                log.Info("Notifying changed files, on " + diskInformation + ",clearing paths at " + DateTime.Now.ToString("o"));
                OnChanged(changes);
            }
        }

        #endregion NotifyChanges

        #endregion Override DelayedQueueComponent<T>

        #endregion Methods
    }
}
