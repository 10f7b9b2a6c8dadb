/*
 * Defines the event kinds and the shape of one filesystem change, as passed through watchers and
 * the delayed queue.
 */
using System;

namespace IO.filesystem.Watcher
{
    public enum FilesystemEventType
    {
        DataUpdated,
        Deleted,
        New,
        RenameDelete,
        RenameNew,
        SyncRename,
        PropertiesUpdated
    }

    public interface IFilesystemEvent
    {
        DateTime TimeStamp { get; }
        FilesystemEventType EventType { get; set; }
        Path.IPath Path { get; set; }
        NodeType NodeType { get; set; }
        bool IsRenameCandidate { get; set; }
    }
}
