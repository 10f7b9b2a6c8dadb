/*
 * Holds the event types and sync directions of the local and remote sides of a conflict. It is
 * built from two stored events or from two client event infos. The values are fixed at
 * construction because every setter is private.
 */
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.Event
{
    /// <summary>
    /// The two sides of a conflict: what happened locally and what happened on the server.
    /// </summary>
    public class EventConflict
    {
        public EventType LocalEventType { get; private set; }
        public EventType RemoteEventType { get; private set; }
        public SyncDirection LocalSyncDirection { get; private set; }
        public SyncDirection RemoteSyncDirection { get; private set; }

        /// <summary>
        /// Sets only the event types, so both sync directions keep their default enum value.
        /// </summary>
        public EventConflict(EventType local, EventType remote)
        {
            LocalEventType = local;
            RemoteEventType = remote;
        }

        /// <summary>
        /// The chained constructor reads the event types first, and then this body reads the
        /// directions from the same events.
        /// </summary>
        public EventConflict(DB.Models.Event local, DB.Models.Event remote)
            : this(local.GetEventType(), remote.GetEventType())
        {
            LocalSyncDirection = local.GetSyncDirection();
            RemoteSyncDirection = remote.GetSyncDirection();
        }

        /// <summary>
        /// Same as the stored-event form, but it reads the types and directions straight from the
        /// info properties.
        /// </summary>
        public EventConflict(IClientEventInfo local, IClientEventInfo remote)
            : this(local.EventType, remote.EventType)
        {
            LocalSyncDirection = local.SyncDirection;
            RemoteSyncDirection = remote.SyncDirection;
        }

        public override string ToString()
        {
            return $"local {LocalEventType} / remote {RemoteEventType}";
        }
    }
}
