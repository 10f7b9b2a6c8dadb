using SoldeLor.DB;

namespace SoldeLor.Event
{
    public static class EventTypeConverter
    {
        /// <summary>
        /// The replica change that a stored event type stands for; types that change nothing on
        /// disk give Idle.
        /// </summary>
        public static ReplicaEventType Convert(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.New:
                    return ReplicaEventType.Create;
                case EventType.DataUpdated:
                case EventType.PropertiesUpdated:
                case EventType.ChecksumChanged:
                    return ReplicaEventType.Change;
                case EventType.Deleted:
                    return ReplicaEventType.Delete;
                case EventType.Renamed:
                case EventType.Moved:
                    return ReplicaEventType.Rename;
                default:
                    return ReplicaEventType.Idle;
            }
        }
    }
}
