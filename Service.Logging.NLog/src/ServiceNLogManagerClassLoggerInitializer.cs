/*
 * Adds a Windows event log target for Error and Fatal messages to the current NLog configuration,
 * or to a new configuration if none exists, then assigns it back and reloads. A static lock keeps
 * concurrent calls from interleaving these steps.
 */
using Logging.NLog;

using NLog;
using NLog.Config;
using NLog.Targets;

namespace Service.Logging.NLog
{
	public class ServiceNLogManagerClassLoggerInitializer : NLogLogManagerClassLogInitializer
	{
		private static object syncRoot = new object();

		public override void InitClassLogger()
		{
			lock (syncRoot)
			{
				base.InitClassLogger();

				// Read after the base call, so the event log rule is added to whatever
				// configuration the base setup left in place.
				var config = LogManager.Configuration;

				if (config == null)
				{
					config = new LoggingConfiguration();
				}
				
                var eventLog = new EventLogTarget("EventLog")
				{
					Source = BelnoZo.Branding.BrandSettings.AppName + "SyncService",
					Log = BelnoZo.Branding.BrandSettings.AppName + "ServiceLog",
					MaxKilobytes = 2048,
				};

                eventLog.Layout = @"${longdate} ${level:uppercase=true} ${threadname} ${logger} ${message}${onexception:${newline}${exception:format=tostring}}";
				// Only messages from Error through Fatal reach the event log.
				config.AddRule(LogLevel.Error, LogLevel.Fatal, eventLog);

				LogManager.Configuration = config;
				LogManager.Configuration.Reload();
			}
		}
	}
}
