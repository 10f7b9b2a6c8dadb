/*
 * Serializable entity holding a file system watcher event as strings: relative path, node type,
 * event type and rename flag, plus the event's timestamp as CreationTime. The Get methods parse
 * the names back into enums, and IsRenameCandidate reads and writes the flag as bool text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using DB.Models;
using IO;
using IO.filesystem.Watcher;
using Utils.Attributes;

namespace SoldeLor.Client.DB
{
    [Serializable]
    public class UnhandledFileSystemEvent : Entity
    {
        public string Path { get; set; } = "";
        public string NodeType { get; set; } = "";
        public string EventType { get; set; } = "";
        public string RenameCandidate { get; set; } = "";

        [DateTimeKind(DateTimeKind.Utc)]
        public DateTime CreationTime { get; set; }

        [IgnoreDataMember]
        public bool IsRenameCandidate 
        {
            // bool.Parse accepts only "True" or "False" (in any case) and throws on any other text
            // in RenameCandidate; the property is kept out of data contract serialization.
            get => bool.Parse(RenameCandidate);
            set => RenameCandidate = value.ToString(); 
        }

        public UnhandledFileSystemEvent() { }

        public UnhandledFileSystemEvent(IFilesystemEvent fsEvent)
        {
            this.Path = fsEvent.Path.Relative;
            this.NodeType = fsEvent.NodeType.ToString();
            this.EventType = fsEvent.EventType.ToString();
            this.RenameCandidate = fsEvent.IsRenameCandidate.ToString();
            this.CreationTime = fsEvent.TimeStamp;
        }

        public NodeType GetNodeType()
        {
            return (NodeType)Enum.Parse(typeof(NodeType), NodeType);
        }

        public FilesystemEventType GetEventType()
        {
            // The event type is parsed as FilesystemEventType, the watcher's enum, not the
            // EventType used by Event rows.
            return (FilesystemEventType)Enum.Parse(typeof(FilesystemEventType), EventType);
        }
    }
}
