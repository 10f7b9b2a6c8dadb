/*
 * Typed, in-memory event description that a stored Event is built from. The constructors fill
 * Path, PathKey and Parent from an IPath, from a raw string, or by copying another
 * IClientEventInfo field by field. The sync fields default to None or Unknown, and the two flags
 * default to false.
 */
using IO.Path;

namespace SoldeLor.DB.Models.Info
{
    public class ClientEventInfo : IClientEventInfo
    {
        public string Path { get; set; }
        public string PathKey { get; set; }
        public string Parent { get; set; }
        public EventType EventType { get; set; }
        public IO.NodeType NodeType { get; set; }
        public SyncStatus SyncStatus { get; set; } = SyncStatus.None;
        public SyncDirection SyncDirection { get; set; } = SyncDirection.None;
        public SyncPathType SyncType { get; set; } = SyncPathType.Unknown;
        public RecursiveMode RecursiveMode { get; set; } = RecursiveMode.None;
        public bool HighPriority { get; set; }
        public bool Revert { get; set; }

        public ClientEventInfo()
        {
        }

        /// <summary>
        /// Takes the relative path, its key and its parent from the path.
        /// </summary>
        public ClientEventInfo(IPath path, EventType eventType, IO.NodeType nodeType)
        {
            Path = path.Relative;
            PathKey = path.Key;
            // Parent comes from the IPath's own parent when there is one, and otherwise from
            // PathHelper on the relative path. A null path argument throws NullReferenceException
            // on the first line.
            Parent = path.Parent?.Relative ?? PathHelper.GetParent(path.Relative);
            EventType = eventType;
            NodeType = nodeType;
        }

        /// <summary>
        /// PathKey is the lower-cased path, as elsewhere on the client.
        /// </summary>
        public ClientEventInfo(string path, EventType eventType, IO.NodeType nodeType)
        {
            Path = path;
            // A null path leaves Path and PathKey null while Parent becomes empty. The Event
            // constructor then turns Path into "" and derives PathKey from that, which also gives
            // "".
            PathKey = path?.ToLower();
            Parent = path == null ? "" : PathHelper.GetParent(path);
            EventType = eventType;
            NodeType = nodeType;
        }

        public ClientEventInfo(IClientEventInfo info)
        {
            Path = info.Path;
            PathKey = info.PathKey;
            Parent = info.Parent;
            EventType = info.EventType;
            NodeType = info.NodeType;
            SyncStatus = info.SyncStatus;
            SyncDirection = info.SyncDirection;
            SyncType = info.SyncType;
            RecursiveMode = info.RecursiveMode;
            HighPriority = info.HighPriority;
            Revert = info.Revert;
        }

        public override string ToString()
        {
            return $"{Path} {EventType} {NodeType} {SyncType} {SyncDirection} {SyncStatus}";
        }
    }
}
