/*
 * Entity recording a relative path to index, together with how to index it. Action starts as
 * PathIndex, a full sync flag makes it FullIndex, and the detailed constructor makes it EventIndex
 * with node type, event type, sync type and rename flag.
 */
using DB.Models;
using IO;
using IO.Path;
using SoldeLor.DB;

namespace SoldeLor.Client.DB
{
    public class IndexPath : Entity
    {
        public string Path { get; set; }
        public NodeType NodeType { get; set; }
        public IndexPathType Action { get; set; } = IndexPathType.PathIndex;
        public ReplicaEventType EventType { get; set; } = ReplicaEventType.Unkown;
        public SyncPathType SyncPathType { get; set; } = SyncPathType.Unknown;
        public bool IsRenameCandidate { get; set; }

        /// <summary>
        /// The other constructors leave EventType as Unkown and SyncPathType as Unknown, and
        /// NodeType at its enum default.
        /// </summary>
        public IndexPath() { }

        public IndexPath(IPath path)
        {
            this.Path = path.Relative;
        }

        public IndexPath(IPath path, bool isFullSyncEvent)
        {
            this.Path = path.Relative;
            if (isFullSyncEvent)
            {
                this.Action = IndexPathType.FullIndex;
            }
        }

        public IndexPath(IPath path, NodeType nodeType, SyncPathType syncPathType, ReplicaEventType eventType, bool isRenameCandidate)
        {
            this.Path = path.Relative;
            this.Action = IndexPathType.EventIndex;
            this.NodeType = nodeType;
            this.EventType = eventType;
            this.SyncPathType = syncPathType;
            this.IsRenameCandidate = isRenameCandidate;
        }
    }
}
