/*
 * Runs the sync service under the service control manager. Construction configures logging,
 * refuses to run alongside the client executable, sets the branded service name and creates WCF
 * hosts for the auth and sync contracts. OnStart opens the hosts and schedules persistent sync
 * three seconds later. OnStop closes the hosts and stops sync.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;
using System.Timers;
using Logging;
using BelnoZo.Branding;
using Service.Logging.NLog;
using Service.windows.Wcf;
using Timer = System.Timers.Timer;

namespace Service.windows
{
	public class WindowsService : ServiceBase
	{
		private static ILog log = LogManager.GetClassLogger(typeof(WindowsService));

		private IContainer components;

		ServiceHost authHost;
		ServiceHost syncHost;
		/// <summary>
		/// Fires once, since OnStart sets AutoReset to false, so sync starts on a timer thread
		/// after OnStart has returned.
		/// </summary>
		readonly Timer timer = new Timer(3000);

		public WindowsService()
		{
			InitializeComponent();
			// Logging is configured before Setup so that its error entry uses the configured
			// logger. InitializeComponent runs first because Setup then replaces its "Service1"
			// name.
			InitializeLogger();
			Setup();
		}

		private void Setup()
		{
			// Refuses to run alongside the client executable: Stop runs OnStop before the hosts
			// exist, then the process exits with code 1, as the console runner's does.
			if (ClientAppAlreadyRunning())
			{
				log.Error("Quit " + BrandSettings.AppName + " service: " + BrandSettings.AppName +
				          " client already running");
				Stop();
				System.Environment.Exit(1);
			}

			ServiceName = BrandSettings.AppName + "SyncService";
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
			log = LogManager.GetClassLogger(typeof(WindowsService));
		}

		protected override void OnStart(string[] args)
		{
			base.OnStart(args);
			log?.Info($"Service opening");
			authHost.Open();
			syncHost.Open();
			log?.Info($"Service opened");

			timer.Elapsed += OnStartupHeavyLoad;
			timer.AutoReset = false;
			timer.Start();
		}

		private void OnStartupHeavyLoad(object sender, ElapsedEventArgs e)
		{
			timer.Elapsed -= OnStartupHeavyLoad;
			// StartPersistantSync on startup
			SyncContract sync = new SyncContract();
			sync.StartPersistantSync();
		}

		protected override void OnStop()
		{
			base.OnStop();
			log?.Info($"Service stopping");
			// Null when Setup stops the service before creating them.
			authHost?.Close();
			syncHost?.Close();
			// A fresh instance is enough, because SyncContract keeps its controller in static
			// fields.
			SyncContract sync = new SyncContract();
			sync.StopPersistantSync();
			log?.Info($"Serviced stopped");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			ServiceName = "Service1";
		}
	}
}
