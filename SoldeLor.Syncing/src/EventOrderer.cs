/*
 * Orders a list of compare events in place so they can be executed: high-priority events first,
 * then directories before files, except that directory deletions go last, then by event kind, then
 * by path length and finally by ordinal path. The sort runs on a worker task. The comparer checks
 * the token set through SetToken on every comparison, so a cancelled sync stops the sort partway.
 * Failures reach the caller wrapped by Task.Wait and are logged before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Logging;
using SoldeLor.DB;
using SoldeLor.Event;
using static SoldeLor.Utilities.ExceptionEx;
using SoldeLor.Cancellation;
using IO.Path;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// The orderer determines how the SoldeLorrary orders how events are executed.
    /// The main logic is to structure a group of events so that when events have to be synchronized,
    /// they are synchronized in the order so that directories and files are deleted,
    /// moved, created, and changed in the correct order so that synchronization can be concurrent.
    /// </summary>
    public class EventOrderer : IEventOrderer, ITokenCancelled
    {
        private static readonly ILog Log = LogManager.GetClassLogger(typeof(EventOrderer));
        private ILog syncLog;
        /// <summary>
        /// Reflects the token stored by SetToken, not the token passed to SortEvents.
        /// </summary>
        public bool IsCancelled => cancellationToken.IsCancellationRequested;

        public EventOrderer()
        {
        }

        public EventOrderer(ILog externalLog)
        {
            syncLog = externalLog;
        }

        /// <summary>
        /// Defaults to None, so without a call to SetToken the comparer never throws for
        /// cancellation.
        /// </summary>
        CancellationToken cancellationToken = CancellationToken.None;

        public List<ICompareEvent> SortEvents(List<ICompareEvent> pEvents)
        {
            // The token from this local source is never cancelled, so this overload cannot be
            // cancelled through it. The source is disposed once the sort returns.
            using (CancellationTokenSource source = new CancellationTokenSource())
            {
                return SortEvents(pEvents, source.Token);
            }
        }

        /// <summary>
        /// Sorts the list in place and returns the same instance. The token given here only stops
        /// the task if it is cancelled before the task starts. Cancellation during the sort comes
        /// from the token given to SetToken.
        /// </summary>
        public List<ICompareEvent> SortEvents(List<ICompareEvent> events, CancellationToken token)
        {
            syncLog?.Info($"Sorting {events.Count} event(s)...");

            try
            {
                // Sort
                Task.Run(() =>
                {
                    events.Sort(SortEventsByType);
                }, token)
                .Wait();

                return events;
            }
            catch (OperationCanceledException oeEx)
            {
                syncLog?.Error("Cancelled sorting events: " + oeEx.Message);
                throw;
            }
            // Wait wraps the comparer's failure in an AggregateException.
            catch (AggregateException agEx) when (agEx.InnerException is ArgumentException aeEx)
            {
                // Only ArgumentExceptions whose message mentions IComparer.Compare() get the dump
                // of every event path. The exception is rethrown in either case.
                if (aeEx.Message.Contains("IComparer.Compare()"))
                {
                    var paths = events.Select(e => e.Event.Path).ToList();
                    // Aggregate folds the paths pairwise. For paths a, b and c the first step
                    // gives " a] , [b]", and the second gives "  a] , [b]] , [c]". A single path
                    // is returned unchanged.
                    var message = paths.Aggregate((s1, s2) => " " + s1 + "] , [" + s2 + "]");
                    Log.Warn("sorting failed and the the following events could not be sorted:" + Environment.NewLine + " " + message);
                }
                throw;
            }
            catch (Exception ex)
            {
                Exception exception;
                // When the helper finds a TaskCanceledException or a
                // CancelledReplicaComparerException within ex, the message of the found exception
                // is logged. Any other failure is rethrown without a log entry.
                if (ex.HasInnerExceptionOfType<TaskCanceledException>(out exception)
                    || ex.HasInnerExceptionOfType<CancelledReplicaComparerException>(out exception))
                {
                    syncLog?.Error("Cancelled sorting events: " + exception.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Comparison used by List.Sort, where a negative result puts eventFirst earlier. A null
        /// event is ordered after a non-null one.
        /// </summary>
        private int SortEventsByType(ICompareEvent eventFirst, ICompareEvent eventSecond)
        {
            ThrowWhenCancelled();

            if (eventFirst == null) return 1;
            // High-priority events come before normal ones, whatever their node type, event type
            // or path.
            if (eventSecond == null || (eventFirst.Event.IsHighPriority && !eventSecond.Event.IsHighPriority)) return -1;
            if (eventSecond.Event.IsHighPriority && !eventFirst.Event.IsHighPriority) return 1;

            var pathLength1 = eventFirst.Event.Path.Length;
            var pathLength2 = eventSecond.Event.Path.Length;

            var t1 = eventFirst.Event.GetEventType();
            var nt1 = eventFirst.Event.GetNodeType();
            var t2 = eventSecond.Event.GetEventType();
            var nt2 = eventSecond.Event.GetNodeType();

            // When node types differ, a directory deletion goes after the other node, and
            // otherwise the non-file node goes first. For example, a deleted directory against a
            // new file returns 1, so the file goes first. A new directory against a changed file
            // returns -1.
            if (nt1 != nt2)
            {
                // Handle directory deletions later.
                if (t1 == EventType.Deleted && nt1 == IO.NodeType.Directory) return 1;
                if (t2 == EventType.Deleted && nt2 == IO.NodeType.Directory) return -1;
                // Handle directories first.
                if (nt1 != IO.NodeType.File) return -1;
                return 1;
            }

            // order[i, j] is -1 when i < j, so ranks sort ascending: New (and checksum changes,
            // handled as new), data/property updates, Moved, Deleted, then NotSet.
            var order = new int[5, 5] { {  0, -1, -1, -1, -1 },
                                        {  1,  0, -1, -1, -1 },
                                        {  1,  1,  0, -1, -1 },
                                        {  1,  1,  1,  0, -1 },
                                        {  1,  1,  1,  1,  0 } };

            var values = new Dictionary<DB.EventType, int>
                { { DB.EventType.New, 0 }, { DB.EventType.ChecksumChanged, 0 }, { DB.EventType.DataUpdated, 1}, { DB.EventType.PropertiesUpdated, 1 }, { DB.EventType.Moved, 2 }, { DB.EventType.Deleted, 3}, { DB.EventType.NotSet, 4 } };

            // An event type that is absent from the map sorts after any mapped type.
            if (!values.TryGetValue(t1, out int val1)) return 1;
            if (!values.TryGetValue(t2, out int val2)) return -1;
            // The table gives the sign of val1 minus val2. For example, Moved (2) against New (0)
            // gives order[2,0] = 1, so the move runs after the creation.
            var ret = order[val1, val2];

            // Same rank here means both events have the same node type and the same kind of event.
            // Shorter paths normally go first, so parents come before children. For directory
            // deletions the sign flips: deleting "a/b" (length 3) against "a" (length 1) returns
            // -1, so the child is removed before its parent.
            if (ret == 0)
            {
                int sign;
                if (nt1 == IO.NodeType.Directory && t1 == EventType.Deleted) sign = -1;
                else sign = 1;

                if (pathLength1 > pathLength2) return sign;
                if (pathLength1 < pathLength2) return -1 * sign;
                // Paths of equal length fall back to ordinal comparison, so the order is
                // deterministic and only identical paths compare equal.
                return string.CompareOrdinal(eventFirst.Event.Path, eventSecond.Event.Path) * sign;
            }
            return ret;
        }

        /// <summary>
        /// The comparer reads this token, so it must be set before SortEvents for cancellation
        /// during the sort to take effect.
        /// </summary>
        public void SetToken(CancellationToken token)
        {
            cancellationToken = token;
        }

        /// <summary>
        /// Throws OperationCanceledException once the stored token has been cancelled.
        /// </summary>
        public void ThrowWhenCancelled()
        {
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
