/*
 * Entry point that picks how the executable runs. It runs as a Windows service when the service
 * control manager starts it, as a blocking console host when started interactively with -d, and
 * otherwise as the WPF installer window. The console host and the service build the same WCF hosts
 * and schedule the same persistent sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using Service.installer;
using BelnoZo.Branding;

namespace Service.windows
{
	static class Program
	{
		private static Runner Runner;

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main()
		{
			var args = Environment.GetCommandLineArgs();
			// UserInteractive is false when the service control manager launches the process,
			// which selects RunService.
			if (Environment.UserInteractive)
			{
				if (args.Contains("-d"))
				{
					Runner = new Runner();
					Runner.Start();
				}
				else
					RunInstaller(args);
			}
			else
				RunService();
		}

		private static void RunInstaller(string[] args)
		{
			RunGUI(args);
		}

		static void RunConsoleInstaller(string[] args)
		{
			CommandLine.ServiceAccountRestrictions serviceAccountRestrictions = new CommandLine.ServiceAccountRestrictions
			{
				Default = ServiceAccount.User,
				Allowed = new List<ServiceAccount>
				{
					ServiceAccount.User
				}
			};
			Console.WriteLine("BRAND = \"" + BrandSettings.AppName + "\"");
			var commandLine = new CommandLine();
			commandLine.Run(args, serviceAccountRestrictions);
		}

		static void RunGUI(string[] args)
		{
			// The array from GetCommandLineArgs starts with the executable path, so a path
			// containing "Debug" in any case also shows the console.
			bool installerDebug = args.Any(arg => arg.ToLower().Contains("debug"));

			if (installerDebug)
				Interop.Console.Show();
			else
				Interop.Console.Hide();

			App app = new App();
			app.InitializeComponent();
			app.Run();
		}

		static void RunService()
		{
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[]
			{
				new WindowsService()
			};
			ServiceBase.Run(ServicesToRun);
		}
	}

}
