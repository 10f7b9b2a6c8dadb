/*
 * Hosts the service in a console process. The constructor configures logging and creates WCF hosts
 * for the auth and sync contracts, or ends the process with code 1 if the client executable is
 * running. Start opens both hosts and schedules persistent sync three seconds later on a timer
 * thread. It then blocks the calling thread until Ctrl+C sets the quit event.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using Logging;
using BelnoZo.Branding;
using Service.Logging.NLog;
using Service.windows.Wcf;
using Timer = System.Timers.Timer;

namespace Service.windows
{
	class Runner
	{
		private static ILog log = LogManager.GetClassLogger(typeof(Runner));

		ServiceHost authHost;
		ServiceHost syncHost;
		/// <summary>
		/// The interval is 3000 ms; Start sets AutoReset to false, so the timer fires once.
		/// </summary>
		readonly Timer timer = new Timer(3000);
		readonly ManualResetEvent _quit = new ManualResetEvent(false);

		public Runner()
		{
			// Logging is configured before Setup so that the error logged there goes through the
			// configured logger.
			InitializeLogger();
			Setup();
		}

		void Setup()
		{
			if (ClientAppAlreadyRunning())
			{
				log.Error("Quit " + BrandSettings.AppName + " service: " + BrandSettings.AppName +
				          " client already running");
				Environment.Exit(1);
			}

			authHost = new ServiceHost(typeof(AuthContract));
			syncHost = new ServiceHost(typeof(SyncContract));
		}

		private bool ClientAppAlreadyRunning()
		{
			var processes = Process.GetProcessesByName(BrandSettings.AppExeName);
			return processes.Length != 0;
		}


		private void InitializeLogger()
		{
			LogManager.ClassLoggerSetup(new ServiceNLogManagerClassLoggerInitializer());
			// Fetched again because the static initializer ran before ClassLoggerSetup configured
			// the manager.
			log = LogManager.GetClassLogger(typeof(Runner));
		}

		internal void Start()
		{
			log?.Info($"Service opening");
			authHost.Open();
			syncHost.Open();
			log?.Info($"Service opened");

			timer.Elapsed += OnStartupHeavyLoad;
			timer.AutoReset = false;
			timer.Start();

			// Setup a handler so we can break out
			Console.CancelKeyPress += (sender, e) =>
			{
				_quit.Set();
			};

			// Wait till we need to quit
			_quit.WaitOne();
		}

		private void OnStartupHeavyLoad(object sender, ElapsedEventArgs e)
		{
			timer.Elapsed -= OnStartupHeavyLoad;
			// StartPersistantSync on startup
			SyncContract sync = new SyncContract();
			sync.StartPersistantSync();
		}

		internal void Stop()
		{
			log?.Info($"Service stopping");
			authHost.Close();
			syncHost.Close();
			SyncContract sync = new SyncContract();
			sync.StopPersistantSync();
			log?.Info($"Serviced stopped");
		}
	}
}
