/*
 * Entity holding an Event's fields with typed enum and bool properties instead of strings. The
 * constructor reads an Event through its typed getters, and ToEvent writes the values back through
 * the Event's setters. Neither direction copies the ID, so each side keeps its own identity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DB.Models;
using IO;
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.Client.DB
{
    public class UnhandledEvent : Entity
    {
        public bool Revert { get; set; }
        public bool IsHighPriority { get; set; }
        public string Path { get; set; }
        public string PathKey { get; set; }
        public string Parent { get; set; }
        public NodeType NodeType { get; set; }
        public EventType EventType { get; set; }
        public SyncStatus SyncStatus { get; set; }
        public SyncPathType SyncType { get; set; }
        public SyncDirection SyncDirection { get; set; }
        public RecursiveMode RecursiveMode { get; set; }

        public UnhandledEvent() { }

        public UnhandledEvent(SoldeLor.DB.Models.Event evnt)
        {
            // The typed getters supply each value, and the Event's IsRevertEvent and
            // IsHighPriority flags map onto Revert and IsHighPriority.
            this.Revert = evnt.IsRevertEvent;
            this.IsHighPriority = evnt.IsHighPriority;
            this.Path = evnt.Path;
            this.PathKey = evnt.PathKey;
            this.Parent = evnt.Parent;
            this.NodeType = evnt.GetNodeType();
            this.EventType = evnt.GetEventType();
            this.SyncStatus = evnt.GetSyncStatus();
            this.SyncType = evnt.GetSyncType();
            this.SyncDirection = evnt.GetSyncDirection();
            this.RecursiveMode = evnt.GetRecursiveMode();
        }

        public SoldeLor.DB.Models.Event ToEvent()
        {
            // The string-backed fields are set through Set methods after the initializer, and
            // RecursiveMode is included, which IgnoredEvent does not carry.
            SoldeLor.DB.Models.Event evnt = new SoldeLor.DB.Models.Event()
            {
                IsRevertEvent = this.Revert,
                IsHighPriority = this.IsHighPriority,
                Path = this.Path,
                PathKey = this.PathKey,
                Parent = this.Parent
            };

            evnt.SetNodeType(this.NodeType);
            evnt.SetEventType(this.EventType);
            evnt.SetSyncStatus(this.SyncStatus);
            evnt.SetSyncType(this.SyncType);
            evnt.SetSyncDirection(this.SyncDirection);
            evnt.SetRecursiveMode(this.RecursiveMode);

            return evnt;
        }
    }
}
