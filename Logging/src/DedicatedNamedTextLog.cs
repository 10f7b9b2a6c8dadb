using System.Linq;
using System.Text;

using global::NLog.Config;
using global::NLog.Targets;

namespace Logging
{
    /// <summary>
    /// A rolling UTF-8 text file that receives every message (Debug and up) of one named logger
    /// once activated. Activating again for the same name replaces the earlier file target.
    /// </summary>
    public class DedicatedNamedTextLog
    {
        private static readonly object syncRoot = new object();

        public string Name { get; }
        public string FileName { get; }

        public DedicatedNamedTextLog(string name, string fileName)
        {
            Name = name;
            FileName = fileName;
        }

        /// <summary>
        /// A UTF-8 file target that rolls over at 10 MB and keeps 9 older files.
        /// </summary>
        internal static FileTarget RollingFileTarget(string name, string fileName, string layout)
        {
            return new FileTarget(name)
            {
                FileName = fileName,
                AutoFlush = true,
                ArchiveAboveSize = 10000000,
                ArchiveNumbering = ArchiveNumberingMode.Rolling,
                MaxArchiveFiles = 9,
                ConcurrentWrites = true,
                KeepFileOpen = false,
                Encoding = Encoding.UTF8,
                Layout = layout,
            };
        }

        public ILog Activate()
        {
            lock (syncRoot)
            {
                var config = global::NLog.LogManager.Configuration ?? new LoggingConfiguration();
                string targetName = "Dedicated." + Name;

                foreach (var old in config.LoggingRules.Where(r => r.Targets.Any(t => t.Name == targetName)).ToList())
                {
                    config.LoggingRules.Remove(old);
                }
                config.RemoveTarget(targetName);

                var target = RollingFileTarget(targetName, FileName, @"${longdate} ${level:uppercase=true} ${threadname} ${message}${onexception:${newline}${exception:format=tostring}}");
                config.AddTarget(target);
                config.LoggingRules.Add(new LoggingRule(Name, global::NLog.LogLevel.Debug, global::NLog.LogLevel.Fatal, target));

                global::NLog.LogManager.Configuration = config;
                // Assigning the same configuration object again does not reach loggers made before.
                global::NLog.LogManager.ReconfigExistingLoggers();
                return LogManager.GetNamedLogger(Name);
            }
        }
    }
}
