using System;
using System.Linq;

namespace Logging
{
    /// <summary>
    /// Hands out class loggers (named after a type) and named loggers (log targets, see
    /// Logging.Targets.LogTargets), and applies the initializers that configure NLog.
    /// Loggers fetched before an initializer ran pick up its configuration afterwards.
    /// </summary>
    public static class LogManager
    {
        private static readonly object syncRoot = new object();

        public static NamedLogFactory NamedFactory { get; } = new NamedLogFactory();

        public static ILog GetClassLogger(Type type)
        {
            return new NLogLog(type?.FullName ?? "Unknown");
        }

        public static ILog GetNamedLogger(string name)
        {
            return new NLogLog(name);
        }

        /// <summary>
        /// The named loggers as one group, e.g. every log of a workspace's vault.
        /// </summary>
        public static LogGroup GetNamedLoggers(params string[] names)
        {
            return new LogGroup(names.Select(GetNamedLogger));
        }

        public static void ClassLoggerSetup(IClassLoggerInitializer initializer)
        {
            lock (syncRoot)
            {
                initializer.InitClassLogger();
            }
        }

        public static void Initialize(ILogManagerInitializer initializer)
        {
            lock (syncRoot)
            {
                initializer.InitializeClassLogger();
            }
        }
    }
}
