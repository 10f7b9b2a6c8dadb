using System;

namespace Logging
{
    public enum LogLevels
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off
    }

    /// <summary>
    /// Level names as settings write them ("DEBUG", "info", ...).
    /// </summary>
    public static class LogLevelTag
    {
        /// <summary>
        /// Unknown or empty names give Info.
        /// </summary>
        public static LogLevels ToEnum(string tag)
        {
            if (!string.IsNullOrWhiteSpace(tag) && Enum.TryParse(tag.Trim(), true, out LogLevels level))
            {
                return level;
            }
            return LogLevels.Info;
        }
    }
}
