using System;

namespace SoldeLor.FilesystemChanges
{
    /// <summary>
    /// Stored filesystem events could not be read (or cleared) from the workspace database.
    /// </summary>
    public class EventLoadExceptions : Exception
    {
        public EventLoadExceptions(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Filesystem events could not be stored in the workspace database.
    /// </summary>
    public class EventCreateExceptions : Exception
    {
        public EventCreateExceptions(string message, Exception innerException) : base(message, innerException) { }
    }
}
