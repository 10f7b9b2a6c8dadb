/*
 * Carries one node change with its event type and sync side, all set at construction. Only
 * SkipEventCreation stays writable.
 */
using IO;
using SoldeLor.DB;

namespace SoldeLor.Events
{
    public class NodeEvent : INodeEvent
    {
        public INodeInfo Node { get; private set; }
        public EventType EventType { get; private set; }
        public SyncPathType SyncPathType { get; private set; }
        public bool SkipEventCreation { get; set; }

        public NodeEvent(INodeInfo node, EventType eventType, SyncPathType syncPathType)
        {
            Node = node;
            EventType = eventType;
            SyncPathType = syncPathType;
        }

        public override string ToString()
        {
            // The null-conditional access keeps ToString working when the node or its path is
            // null.
            return $"{EventType} {Node?.Type} {Node?.Path?.Relative} ({SyncPathType})";
        }
    }
}
