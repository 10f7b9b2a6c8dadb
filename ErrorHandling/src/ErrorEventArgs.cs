using System;

namespace ErrorHandling
{
    /// <summary>
    /// An error raised by a component: a numeric code (e.g. 2002: watcher buffer overflow, events
    /// may be lost), a message and the exception if there was one.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public int Code { get; }
        public string Message { get; }
        public Exception Exception { get; }

        public ErrorEventArgs(int code, string message, Exception exception = null)
        {
            Code = code;
            Message = message;
            Exception = exception;
        }
    }
}
