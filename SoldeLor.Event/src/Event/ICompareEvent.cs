namespace SoldeLor.Event
{
    /// <summary>
    /// An event as the comparison of both replicas left it, with its conflict if both sides
    /// changed.
    /// </summary>
    public interface ICompareEvent
    {
        DB.Models.Event Event { get; }
        bool IsConflict { get; }
        bool Negotiate { get; }
        bool Force { get; set; }
        EventConflict ConflictTypes { get; }
        bool IncompatibleCaseSensitivity { get; }

        void SetConflict(DB.Models.Event local, DB.Models.Event remote);
        void SetConflict(EventConflict conflictTypes);
        void ResolveConflict();
        void SetIncompatibleCaseSensitivity();
    }
}
