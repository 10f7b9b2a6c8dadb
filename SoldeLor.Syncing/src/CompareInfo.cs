using SoldeLor.DB.Models.Info;
using SoldeLor.Event;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Used to distinguish between whether an event is conflicted.
    /// Used in the phase of resolving between two events and has to model a state of 
    /// what conflicts has both divergent events.
    /// 
    /// A ICompare Event contains conflictdata were CompareEvent contains the event.
    /// </summary>
    public class CompareInfo : ICompareInfo
    {
        public IClientEventInfo EventInfo { get; private set; }
        public bool IsConflict { get; private set; }
        public bool Negotiate { get; private set; }
        public bool Force { get; set; }
        public EventConflict ConflictTypes { get; private set; }
        public bool IncompatibleCaseSensitivity { get; private set; }

        /// <summary>
        /// Starts without a conflict and without negotiation.
        /// </summary>
        public CompareInfo(IClientEventInfo eventInfo)
            : this(eventInfo, null, false)
        {
        }

        /// <summary>
        /// IsConflict is true exactly when conflictTypes is non-null.
        /// </summary>
        public CompareInfo(IClientEventInfo eventInfo, EventConflict conflictTypes, bool negotiate)
        {
            EventInfo = eventInfo;
            Negotiate = negotiate;
            ConflictTypes = conflictTypes;
            IsConflict = ConflictTypes != null;
        }

        public void SetConflict(IClientEventInfo local, IClientEventInfo remote)
        {
            ConflictTypes = new EventConflict(local, remote);
            IsConflict = ConflictTypes != null;
        }

        public void SetConflict(EventConflict conflictTypes)
        {
            ConflictTypes = conflictTypes;
            IsConflict = ConflictTypes != null;
        }
        /// <summary>
        /// Clears the flag and the data together so they stay consistent.
        /// </summary>
        public void ResolveConflict()
        {
            IsConflict = false;
            ConflictTypes = null;
        }
        public void SetIncompatibleCaseSensitivity()
        {
            IncompatibleCaseSensitivity = true;
        }
    }

}
