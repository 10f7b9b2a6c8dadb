/*
 * Builds a rolling UTF-8 text file target from the file name, backup count, minimum level and size
 * limit given to the constructor. It adds that target to the current NLog configuration, or to a
 * new one if none exists, and publishes the configuration. Only then does it run the base
 * initialization. A static lock serializes these steps across all instances.
 */
using System;
using System.Text;

using Logging.NLog;
using LogLevelTag = Logging.LogLevelTag;

using NLog;
using NLog.Config;
using NLog.Conditions;
using NLog.Targets;

namespace Service.Logging.NLog
{
	public class ServiceNLogManagerInitializer : NLogLogManagerInitializer
	{
		private static object syncRoot = new object();

		private string fileName;
		private int maxBackups;
		private String logLevel;
		private int maxFileSize;

		public ServiceNLogManagerInitializer(string fileName, int maxBackups, string logLevel, int maxFileSize)
		{
			this.fileName = fileName;
			this.maxBackups = maxBackups;
			this.logLevel = logLevel;
			this.maxFileSize = maxFileSize;
		}

		public override void InitializeClassLogger()
		{
			lock (syncRoot)
			{
				var config = LogManager.Configuration;

				if (config == null)
				{
					config = new LoggingConfiguration();
				}

				var fileTarget = new FileTarget("ClassTextLogger")
				{
					AutoFlush = true,
					FileName = fileName,
					ArchiveAboveSize = maxFileSize,
					ArchiveNumbering = ArchiveNumberingMode.Rolling,
					ConcurrentWrites = true,
					KeepFileOpen = false,
					MaxArchiveFiles = maxBackups,
					ArchiveFileKind = FilePathKind.Absolute,
					Encoding = Encoding.UTF8,
				};
				fileTarget.Layout = @"${longdate} ${level:uppercase=true} ${threadname} ${logger} ${message}${onexception:${newline}${exception:format=tostring}}";

				// The level string is parsed into a tag enum and mapped to the rule's lower bound,
				// so every level from there up to Fatal is written to the file.
				config.AddRule(LogLevelConverter.ToMaxNLogLevel(LogLevelTag.ToEnum(logLevel)), LogLevel.Fatal, fileTarget);

				LogManager.Configuration = config;
				LogManager.Configuration.Reload();

				// The base setup runs last, after the file target is already part of
				// LogManager.Configuration.
				base.InitializeClassLogger();
			}
		}

	}

}
