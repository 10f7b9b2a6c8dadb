using IO;
using IO.Path;
using SoldeLor.DB;

namespace SoldeLor.Event
{
    /// <summary>
    /// A change seen on a replica (by the file-system watcher or a sync handler).
    /// </summary>
    public interface IReplicaEvent
    {
        IPath Path { get; }
        ReplicaEventType EventType { get; }
        SyncPathType SyncPathType { get; }
        NodeType NodeType { get; }
        bool IsRenameCandidate { get; set; }
    }
}
