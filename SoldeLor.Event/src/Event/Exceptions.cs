using System;

namespace SoldeLor.Event
{
    /// <summary>
    /// Events could not be written, so the changes they stand for cannot be synced.
    /// </summary>
    public class EventSaveExceptions : Exception
    {
        public EventSaveExceptions(string message) : base(message) { }
        public EventSaveExceptions(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Stored events could not be changed or deleted; some may now be wrong.
    /// </summary>
    public class EventUpdateExceptions : Exception
    {
        public EventUpdateExceptions(string message) : base(message) { }
        public EventUpdateExceptions(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The database and the event cache changed by different amounts.
    /// </summary>
    public class EventDbAndCacheMightBeIncorrectExceptions : Exception
    {
        public EventDbAndCacheMightBeIncorrectExceptions(string message) : base(message) { }
    }
}
