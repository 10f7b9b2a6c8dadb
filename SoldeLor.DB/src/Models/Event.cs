/*
 * Stored sync event row that keeps each enum and each flag as a string column. The defaults are
 * the names of the neutral members (File, NotSet, None, Unknown) and "False". The info constructor
 * fills the columns through the Set methods, and the Get methods parse the text back with
 * Enum.Parse. CloneMembersTo copies the raw strings, so a copy needs no parsing.
 */
using System;
using DB.Models;
using IO.Path;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.DB.Models
{
    /// <summary>
    /// One stored sync event. Enum values and flags are kept as their text ("File", "ToSync",
    /// "True"), the Get*/Set* members convert them.
    /// </summary>
    [Serializable]
    public class Event : Entity
    {
        public string Path { get; set; } = "";
        public string PathKey { get; set; } = "";
        public string Parent { get; set; } = "";
        public string NodeType { get; set; } = IO.NodeType.File.ToString();
        public string EventType { get; set; } = DB.EventType.NotSet.ToString();
        public string SyncStatus { get; set; } = DB.SyncStatus.None.ToString();
        public string SyncDirection { get; set; } = DB.SyncDirection.None.ToString();
        public string SyncType { get; set; } = SyncPathType.Unknown.ToString();
        public string RecursiveMode { get; set; } = DB.RecursiveMode.None.ToString();
        /// <summary>
        /// Both flags default to the text "False", which IsRevertEvent and IsHighPriority read back
        /// as false.
        /// </summary>
        public string Revert { get; set; } = false.ToString();
        public string HighPriority { get; set; } = false.ToString();
        public string WorkspaceName { get; set; } = "";
        public string LocationId { get; set; } = "";

        public bool IsHighPriority
        {
            // bool.TryParse ignores letter case, so "true" and "TRUE" both read as true. Any other
            // text, null included, reads as false instead of throwing, unlike the Get enum
            // accessors.
            get => bool.TryParse(HighPriority, out bool value) && value;
            set => HighPriority = value.ToString();
        }

        public bool IsRevertEvent
        {
            get => bool.TryParse(Revert, out bool value) && value;
            set => Revert = value.ToString();
        }

        public Event()
        {
        }

        /// <summary>
        /// Copies the description; a missing key or parent is derived from the path. The ID is
        /// left empty so the store gives the row its own.
        /// </summary>
        public Event(IClientEventInfo info)
        {
            Path = info.Path ?? "";
            // Path was made non-null on the line above, so ToLower cannot fail here. For example,
            // "Docs/A.txt" gives the key "docs/a.txt" when the info carries no key.
            PathKey = info.PathKey ?? Path.ToLower();
            Parent = info.Parent ?? PathHelper.GetParent(Path);
            SetNodeType(info.NodeType);
            SetEventType(info.EventType);
            SetSyncStatus(info.SyncStatus);
            SetSyncDirection(info.SyncDirection);
            SetSyncType(info.SyncType);
            SetRecursiveMode(info.RecursiveMode);
            IsRevertEvent = info.Revert;
            IsHighPriority = info.HighPriority;
        }

        /// <summary>
        /// Enum.Parse throws ArgumentException on text that is not a member name, an empty string
        /// included. This overload is case-sensitive, so each column must hold an exact name, as
        /// the matching Set method writes it.
        /// </summary>
        public IO.NodeType GetNodeType() => (IO.NodeType)Enum.Parse(typeof(IO.NodeType), NodeType);
        public EventType GetEventType() => (EventType)Enum.Parse(typeof(EventType), EventType);
        public SyncStatus GetSyncStatus() => (SyncStatus)Enum.Parse(typeof(SyncStatus), SyncStatus);
        public SyncPathType GetSyncType() => (SyncPathType)Enum.Parse(typeof(SyncPathType), SyncType);
        public SyncDirection GetSyncDirection() => (SyncDirection)Enum.Parse(typeof(SyncDirection), SyncDirection);
        public RecursiveMode GetRecursiveMode() => (RecursiveMode)Enum.Parse(typeof(RecursiveMode), RecursiveMode);

        public void SetNodeType(IO.NodeType value) => NodeType = value.ToString();
        public void SetEventType(EventType value) => EventType = value.ToString();
        public void SetSyncStatus(SyncStatus value) => SyncStatus = value.ToString();
        public void SetSyncType(SyncPathType value) => SyncType = value.ToString();
        public void SetSyncDirection(SyncDirection value) => SyncDirection = value.ToString();
        public void SetRecursiveMode(RecursiveMode value) => RecursiveMode = value.ToString();

        /// <summary>
        /// Copies every member, the ID included, onto another event.
        /// </summary>
        public void CloneMembersTo(Event evnt)
        {
            // The strings are copied as they are, with no Get/Set round trip, so even text that
            // would not parse is carried over unchanged.
            evnt.ID = ID;
            evnt.Path = Path;
            evnt.PathKey = PathKey;
            evnt.Parent = Parent;
            evnt.NodeType = NodeType;
            evnt.EventType = EventType;
            evnt.SyncStatus = SyncStatus;
            evnt.SyncDirection = SyncDirection;
            evnt.SyncType = SyncType;
            evnt.RecursiveMode = RecursiveMode;
            evnt.Revert = Revert;
            evnt.HighPriority = HighPriority;
            evnt.WorkspaceName = WorkspaceName;
            evnt.LocationId = LocationId;
        }

        /// <summary>
        /// All members on one line, for logs.
        /// </summary>
        public string GetObjectState()
        {
            // Lists ID and every column except WorkspaceName and LocationId, while ToString shows
            // only a short subset.
            return $"ID={ID} Path={Path} PathKey={PathKey} Parent={Parent} NodeType={NodeType} EventType={EventType} SyncStatus={SyncStatus} SyncDirection={SyncDirection} SyncType={SyncType} RecursiveMode={RecursiveMode} Revert={Revert} HighPriority={HighPriority}";
        }

        public override string ToString()
        {
            // For example, "New File docs/a.txt (Remote, Download, ToSync)": event type, node type
            // and path, then sync type, direction and status.
            return $"{EventType} {NodeType} {Path} ({SyncType}, {SyncDirection}, {SyncStatus})";
        }
    }
}
