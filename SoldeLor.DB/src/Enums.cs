namespace SoldeLor.DB
{
    /// <summary>
    /// Kind of change an event stands for. Events are stored with the member name, and the sync
    /// handlers are found by it (New, Deleted, DataUpdated, PropertiesUpdated), so names must not
    /// change.
    /// </summary>
    public enum EventType
    {
        NotSet,
        New,
        DataUpdated,
        PropertiesUpdated,
        Deleted,
        Renamed,
        Moved,
        Conflict,
        AddPaths,
        ChecksumChanged,
        IgnoreEvents,
        SkipProblematicEvents,
        Event
    }

    /// <summary>
    /// Where an event is in its sync life; stored by name.
    /// </summary>
    public enum SyncStatus
    {
        None,
        NEW,
        ToSync,
        Syncing,
        Synced,
        Failed
    }

    /// <summary>
    /// Which side an event was seen on (Local: this machine, Remote: the server), or a special
    /// kind of path; stored by name, and the sync handler namespace is taken from it.
    /// </summary>
    public enum SyncPathType
    {
        Unknown,
        Local,
        Remote,
        Incomplete,
        UpdatedPath,
        File,
        Movement,
        FailedPaths
    }

    /// <summary>
    /// Direction a change has to travel; None lets the comparison decide.
    /// </summary>
    public enum SyncDirection
    {
        None,
        Upload,
        Download,
        FromClient
    }

    /// <summary>
    /// How a directory event applies to what is below it.
    /// </summary>
    public enum RecursiveMode
    {
        None,
        Ignore,
        ClientOnly,
        Both
    }

    /// <summary>
    /// Change reported by a replica (file-system watcher or sync handler). "Unkown" is spelled so
    /// because it is stored by name.
    /// </summary>
    public enum ReplicaEventType
    {
        Unkown,
        Idle,
        Create,
        Change,
        Delete,
        Rename
    }
}
