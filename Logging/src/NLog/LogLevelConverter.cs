/*
 * Translates the logging library's own level enum into NLog's level objects, one case per rank.
 */
namespace Logging.NLog
{
    public static class LogLevelConverter
    {
        /// <summary>
        /// The NLog level of the same rank; Off gives NLog's Off.
        /// </summary>
        public static global::NLog.LogLevel ToMaxNLogLevel(LogLevels level)
        {
            switch (level)
            {
                case LogLevels.Trace: return global::NLog.LogLevel.Trace;
                case LogLevels.Debug: return global::NLog.LogLevel.Debug;
                case LogLevels.Info: return global::NLog.LogLevel.Info;
                case LogLevels.Warn: return global::NLog.LogLevel.Warn;
                case LogLevels.Error: return global::NLog.LogLevel.Error;
                case LogLevels.Fatal: return global::NLog.LogLevel.Fatal;
                // Besides Off, any integer cast to LogLevels outside the named members lands here,
                // so an unknown level switches logging off.
                default: return global::NLog.LogLevel.Off;
            }
        }
    }
}
