using System;

namespace SoldeLor.Utils.Loading
{
    /// <summary>
    /// How long a load took, and the exception when it failed (null on success).
    /// </summary>
    public class LoadedEventArgs : EventArgs
    {
        public TimeSpan Duration { get; }
        public Exception Exception { get; }
        public bool Succeeded => Exception == null;

        public LoadedEventArgs(TimeSpan duration, Exception exception)
        {
            Duration = duration;
            Exception = exception;
        }
    }
}
