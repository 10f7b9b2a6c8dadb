/*
 * Serializable entity that holds the fields of an Event (path, lowercase key, parent, node type,
 * event type, sync type, direction, revert) as strings. Enum values are stored as member names and
 * Revert as bool text, and the Get methods parse them back. Constructors build it from an Event
 * (ID included), from a path and client info (deriving key and parent), or from an IRelativePath.
 * Clone methods copy fields with or without the ID, which the repository relies on when it
 * overwrites a stored row, and ToEvent or ToUniqueEvent turn it back into an Event.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DB.Models;
using IO;
using IO.Path;
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.Client.DB
{
    [Serializable]
    public class IgnoredEvent : Entity
    {
        public string Path { get; set; } = "";
        public string PathKey { get; set; } = "";
        public string Parent { get; set; } = "";
        public string NodeType { get; set; } = "";
        public string EventType { get; set; } = "";
        public string SyncType { get; set; } = "";
        public string SyncDirection { get; set; } = "";
        /// <summary>
        /// Revert holds bool text and starts as "False".
        /// </summary>
        public string Revert { get; set; } = false.ToString();

        public IgnoredEvent()
        {
        }

        public IgnoredEvent(SoldeLor.DB.Models.Event evnt)
        {
            // Copying the ID means an ignored row added from this instance shares the Event's ID.
            this.ID = evnt.ID;
            this.Path = evnt.Path;
            this.PathKey = evnt.PathKey;
            this.Parent = evnt.Parent;
            this.Revert = evnt.Revert;
            this.NodeType = evnt.NodeType;
            this.EventType = evnt.EventType;
            this.SyncType = evnt.SyncType;
            this.SyncDirection = evnt.SyncDirection;
        }

        public IgnoredEvent(string path, IClientEventInfo info)
        {
            this.Path = path;
            // PathKey is the lowercase path, so "Docs/A.txt" gives "docs/a.txt"; Parent comes from
            // PathHelper.
            this.PathKey = path.ToLower();
            this.Parent = PathHelper.GetParent(path);
            this.Revert = info.Revert.ToString();
            this.NodeType = info.NodeType.ToString();
            this.EventType = info.EventType.ToString();
            this.SyncType = info.SyncType.ToString();
            this.SyncDirection = info.SyncDirection.ToString();
        }

        public IgnoredEvent(IRelativePath relativePath, NodeType nodeType, EventType eventType, SyncPathType syncPathType, SyncDirection syncDirection, bool revert)
        {
            this.Path = relativePath.Path;
            // Here the key and the parent come from the IRelativePath instead of being derived
            // from the path string.
            this.PathKey = relativePath.Key;
            this.Revert = revert.ToString();
            this.Parent = relativePath.Parent.Path;
            this.NodeType = nodeType.ToString();
            this.EventType = eventType.ToString();
            this.SyncType = syncPathType.ToString();
            this.SyncDirection = syncDirection.ToString();
        }

        public NodeType GetNodeType()
        {
            // Enum.Parse is case-sensitive by default and throws if the stored text does not name
            // a NodeType member; the other Get methods behave the same way.
            return (NodeType) Enum.Parse(typeof(NodeType), this.NodeType);
        }

        public EventType GetEventType()
        {
            return (EventType)Enum.Parse(typeof(EventType), this.EventType);
        }

        public SyncPathType GetSyncType()
        {
            return (SyncPathType)Enum.Parse(typeof(SyncPathType), this.SyncType);
        }

        public SyncDirection GetSyncDirection()
        {
            return (SyncDirection)Enum.Parse(typeof(SyncDirection), this.SyncDirection);
        }

        public bool IsRevert()
        {
            // TryParse accepts "True" or "False" in any case; any other text reads as false
            // instead of throwing.
            if (Boolean.TryParse(Revert, out var val))
            {
                return val;
            }
            return false;
        }

        public void SetNodeType(NodeType nodeType)
        {
            this.NodeType = nodeType.ToString();
        }

        public void SetEventType(EventType eventType)
        {
            this.EventType = eventType.ToString();
        }

        public void SetSyncType(SyncPathType syncType)
        {
            this.SyncType = syncType.ToString();
        }

        public void SetSyncDirection(SyncDirection syncDirection)
        {
            this.SyncDirection = syncDirection.ToString();
        }

        public void CloneMembersTo(IgnoredEvent evnt)
        {
            // Copies the ID too, so the target takes on this instance's identity.
            evnt.ID = ID;
            evnt.Path = Path;
            evnt.PathKey = PathKey;
            evnt.NodeType = NodeType;
            evnt.EventType = EventType;
            evnt.Parent = Parent;
            evnt.Revert = Revert;
            evnt.SyncType = SyncType;
            evnt.SyncDirection = SyncDirection;
        }

        public void CloneMembersToWithoutID(IgnoredEvent evnt)
        {
            // The target keeps its own ID; the repository uses this to rewrite a stored row in
            // place.
            evnt.Path = Path;
            evnt.PathKey = PathKey;
            evnt.NodeType = NodeType;
            evnt.EventType = EventType;
            evnt.Parent = Parent;
            evnt.Revert = Revert;
            evnt.SyncType = SyncType;
            evnt.SyncDirection = SyncDirection;
        }

        public void CloneMembersFrom(SoldeLor.DB.Models.Event evnt)
        {
            // The ID is copied along with every other field the Event shares.
            this.ID = evnt.ID;
            this.Path = evnt.Path;
            this.PathKey = evnt.PathKey;
            this.NodeType = evnt.NodeType;
            this.EventType = evnt.EventType;
            this.Parent = evnt.Parent;
            this.Revert = evnt.Revert;
            this.SyncType = evnt.SyncType;
            this.SyncDirection = evnt.SyncDirection;
        }

        public void CloneMembersFrom(string path, IClientEventInfo info)
        {
            // The ID is left as it is, and PathKey and Parent are derived the same way as in the
            // path and info constructor.
            this.Path = path;
            this.PathKey = path.ToLower();
            this.NodeType = info.NodeType.ToString();
            this.EventType = info.EventType.ToString();
            this.Parent = PathHelper.GetParent(path);
            this.Revert = info.Revert.ToString();
            this.SyncType = info.SyncType.ToString();
            this.SyncDirection = info.SyncDirection.ToString();
        }

        public SoldeLor.DB.Models.Event ToEvent()
        {
            // Carries the ID over; the Event fields this class doesn't hold, such as status or
            // priority, stay at the Event's defaults.
            return new SoldeLor.DB.Models.Event()
            {
                ID = this.ID,
                Path = this.Path,
                PathKey = this.PathKey,
                NodeType = this.NodeType,
                EventType = this.EventType,
                Parent = this.Parent,
                Revert = this.Revert,
                SyncType = this.SyncType,
                SyncDirection = this.SyncDirection
            };
        }

        public SoldeLor.DB.Models.Event ToUniqueEvent()
        {
            // Same as ToEvent but without copying the ID.
            return new SoldeLor.DB.Models.Event()
            {
                Path = this.Path,
                PathKey = this.PathKey,
                NodeType = this.NodeType,
                EventType = this.EventType,
                Parent = this.Parent,
                Revert = this.Revert,
                SyncType = this.SyncType,
                SyncDirection = this.SyncDirection
            };
        }
    }
}
