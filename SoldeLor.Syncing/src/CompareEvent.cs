/*
 * Wraps one database event together with the conflict state found when it is compared against its
 * counterpart on the other replica. IsConflict is kept in step with ConflictTypes: every method or
 * constructor that assigns ConflictTypes recomputes it, and ResolveConflict clears both. Force is
 * the only property callers may set directly. IncompatibleCaseSensitivity can only be switched on
 * and never back off.
 */
using SoldeLor;
using SoldeLor.Event;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// The toplevel compare model that contain both the event data and conflict data between two events.
    /// </summary>
    public class CompareEvent : ICompareEvent
    {
        public DB.Models.Event Event { get; private set; }
        public bool IsConflict { get; private set; }
        public bool Negotiate { get; private set; }
        public bool Force { get; set; }
        public EventConflict ConflictTypes { get; private set; }
        public bool IncompatibleCaseSensitivity { get; private set; }

        /// <summary>
        /// IsConflict keeps its default of false, which matches the null ConflictTypes.
        /// </summary>
        public CompareEvent(DB.Models.Event evnt)
        {
            Event = evnt;
            ConflictTypes = null;
            Negotiate = false;
        }

        public CompareEvent(DB.Models.Event evnt, EventConflict conflictTypes, bool negotiate)
        {
            Event = evnt;
            Negotiate = negotiate;
            ConflictTypes = conflictTypes;
            IsConflict = ConflictTypes != null;
        }

        /// <summary>
        /// Set the compare event from an ICompareInfo
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="compareInfo"></param>
        public CompareEvent(DB.Models.Event evnt, ICompareInfo compareInfo)
        {
            Event = evnt;
            // compareInfo is dereferenced here, so it must not be null. Its Negotiate flag and
            // conflict data are taken over, and the conflict flag is derived from that data.
            Negotiate = compareInfo.Negotiate;
            ConflictTypes = compareInfo.ConflictTypes;
            IsConflict = ConflictTypes != null;
        }

        public void SetConflict(DB.Models.Event local, DB.Models.Event remote)
        {
            // A constructed EventConflict is never null, so this overload always marks the event
            // as conflicted.
            ConflictTypes = new EventConflict(local, remote);
            IsConflict = ConflictTypes != null;
        }

        public void SetConflict(EventConflict conflictTypes)
        {
            // Passing null clears the conflict flag as well, just as ResolveConflict does.
            ConflictTypes = conflictTypes;
            IsConflict = ConflictTypes != null;
        }
        public void ResolveConflict()
        {
            IsConflict = false;
            ConflictTypes = null;
        }

        public void SetIncompatibleCaseSensitivity()
        {
            IncompatibleCaseSensitivity = true;
        }

        public override string ToString()
        {
            return $"[{Event.SyncType}][{Event.EventType}][{Event.NodeType}][{Event.Path}]";
        }
    }
}
