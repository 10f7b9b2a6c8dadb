/*
 * Describes the comparison outcome for one client event: its conflict state and types, negotiation
 * and force flags, a case-sensitivity incompatibility marker, and methods to set or resolve
 * conflicts.
 */
using System.Security.Cryptography;
using SoldeLor.DB.Models.Info;
using SoldeLor.Event;

namespace SoldeLor.Syncing
{
    public interface ICompareInfo
    {
        IClientEventInfo EventInfo { get; }
        bool Negotiate { get; }
        bool IsConflict { get; }
        bool Force { get; set; }
        EventConflict ConflictTypes { get; }
        bool IncompatibleCaseSensitivity { get; }

        void SetConflict(IClientEventInfo local, IClientEventInfo remote);
        void SetConflict(EventConflict conflictTypes);
        void SetIncompatibleCaseSensitivity();

        void ResolveConflict();
    }
}
