using IO;
using IO.Path;
using SoldeLor.DB;

namespace SoldeLor.Event
{
    public class ReplicaEvent : IReplicaEvent
    {
        public IPath Path { get; private set; }
        public ReplicaEventType EventType { get; private set; }
        public SyncPathType SyncPathType { get; private set; }
        public NodeType NodeType { get; private set; }
        public bool IsRenameCandidate { get; set; }

        /// <summary>
        /// A change the file-system watcher saw at an absolute path under root: a local change,
        /// of a directory when one exists there now, else of a file.
        /// </summary>
        public ReplicaEvent(string root, string absolutePath, ReplicaEventType eventType)
        {
            Path = GlobalPathFactory.GetRootless().CreateFromAbsolutePath(root, absolutePath);
            EventType = eventType;
            SyncPathType = SyncPathType.Local;
            NodeType = System.IO.Directory.Exists(absolutePath) ? NodeType.Directory : NodeType.File;
        }

        /// <summary>
        /// A change at a path relative to root, with its side and node type given.
        /// </summary>
        public ReplicaEvent(string root, string relativePath, ReplicaEventType eventType, SyncPathType syncPathType, NodeType nodeType)
        {
            Path = GlobalPathFactory.GetRootless().CreateFromRelativePath(root, relativePath);
            EventType = eventType;
            SyncPathType = syncPathType;
            NodeType = nodeType;
        }

        public override string ToString()
        {
            return $"{EventType} {NodeType} {Path?.Relative} ({SyncPathType})";
        }
    }
}
