using System;

namespace Logging
{
    /// <summary>
    /// A logger: a class logger (named after its type) or a named logger (a log target such as
    /// the application log or a workspace's sync log).
    /// </summary>
    public interface ILog
    {
        string Name { get; }

        void Debug(string message);
        void Debug(string message, Exception exception);
        void Info(string message);
        void Info(string message, Exception exception);
        void Warn(string message);
        void Warn(string message, Exception exception);
        void Error(string message);
        void Error(string message, Exception exception);
        void Error(Exception exception);
        void Fatal(string message);
        void Fatal(string message, Exception exception);
    }
}
