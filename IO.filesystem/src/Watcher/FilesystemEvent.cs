/*
 * Implements IFilesystemEvent by recording a path, an event type and the local creation time, with
 * an optional rename-candidate flag. NodeType stays at its default unless a caller sets it.
 */
using System;

namespace IO.filesystem.Watcher
{
    public class FilesystemEvent : IFilesystemEvent
    {
        //Methods
        #region Methods

        //Properties
        #region Properties

        public DateTime TimeStamp { get; private set; }
        public FilesystemEventType EventType { get; set; }
        public Path.IPath Path { get; set; }
        public NodeType NodeType { get; set; }
        public bool IsRenameCandidate { get; set; }

        #endregion Properties

        //Constructor
        #region Constructor

        public FilesystemEvent(Path.IPath path, FilesystemEventType eventType)
        {
            Path = path;
            EventType = eventType;
            // TimeStamp is set only here, from the local clock at construction, and it has no
            // public setter.
            TimeStamp = DateTime.Now;
        }
        public FilesystemEvent(Path.IPath path, FilesystemEventType eventType, bool isRenameCandidate)
        {
            Path = path;
            EventType = eventType;
            TimeStamp = DateTime.Now;
            IsRenameCandidate = isRenameCandidate;
        }

        #endregion Constructor

        //Override

        public override string ToString()
        {
            // No space follows Event, so a New event prints as [EventNew] followed by the relative
            // path.
            return "[Event" + EventType.ToString() + "] on " + Path.Relative;
        }

        #endregion Methods

    }
}
