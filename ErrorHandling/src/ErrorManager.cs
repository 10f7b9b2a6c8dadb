using System;

using Logging;

namespace ErrorHandling
{
    /// <summary>
    /// Central error reports: each goes to the logger named after the reporting component's tag,
    /// with its code.
    /// </summary>
    public static class ErrorManager
    {
        public enum LogCode
        {
            FileSystemWatcher = 2000,
            FSW_FailedToStart = 2001,
            FSW_BufferOverflow = 2002,
        }

        public static void Report(string tag, LogCode code, string message, Exception exception = null)
        {
            var log = LogManager.GetNamedLogger(string.IsNullOrEmpty(tag) ? nameof(ErrorManager) : tag);
            string text = "[" + code + " " + (int)code + "] " + message;
            if (exception != null)
                log.Error(text, exception);
            else
                log.Error(text);
        }
    }
}
