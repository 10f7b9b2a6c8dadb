using System;
using System.IO;

using global::NLog.Config;

namespace Logging.NLog
{
    /// <summary>
    /// Base NLog setup for class loggers: every logger from Info up goes to a rolling file
    /// &lt;LocalApplicationData&gt;/&lt;AppName&gt;/Logs/&lt;program&gt;.log (under Mono too, where the process is mono). Subclasses add targets after calling it.
    /// </summary>
    public class NLogLogManagerClassLogInitializer : IClassLoggerInitializer
    {
        private static readonly object syncRoot = new object();

        public virtual void InitClassLogger()
        {
            lock (syncRoot)
            {
                var config = global::NLog.LogManager.Configuration ?? new LoggingConfiguration();
                if (config.FindTargetByName("ClassLogger") == null)
                {
                    string directory = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        BelnoZo.Branding.BrandSettings.AppName, "Logs");
                    var target = DedicatedNamedTextLog.RollingFileTarget("ClassLogger",
                        Path.Combine(directory, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log"),
                        @"${longdate} ${level:uppercase=true} ${threadname} ${logger} ${message}${onexception:${newline}${exception:format=tostring}}");
                    config.AddRule(global::NLog.LogLevel.Info, global::NLog.LogLevel.Fatal, target);
                }
                global::NLog.LogManager.Configuration = config;
                // Assigning the same configuration object again does not reach loggers made before.
                global::NLog.LogManager.ReconfigExistingLoggers();
            }
        }
    }
}
