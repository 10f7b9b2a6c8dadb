/*
 * Configures installation of the sync service from GlobalInstallerParam.Param, replacing the
 * designer defaults with the account, optional credentials, branded name, display name and
 * description. Before installation, the service installer's event log installer is pointed at a
 * branded log and source. After installation, a first entry is written there. Failures in either
 * event log step are printed to the console and do not abort the install.
 */
using System;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Xml;
using Logging;
using BelnoZo.Branding;
using Service.installer.Params;
using Service.Logging.NLog;

namespace Service.windows
{
	[RunInstaller(true)]
	public partial class ProjectInstaller : Installer
	{
		private static readonly ILog log = LogManager.GetClassLogger(typeof(ProjectInstaller));
		private InstallerParams @params;
		/// <summary>
		/// CreateEventSource registers this log name and source pair and WriteFirstLog writes with
		/// it, so the two must match. For example, AppName "X" gives log "XServiceLog" and source
		/// "XSyncService".
		/// </summary>
		private readonly string logName = BrandSettings.AppName + "ServiceLog";
		private readonly string source = BrandSettings.AppName + "SyncService";

		public ProjectInstaller()
		{
			// Must run first, because it creates both installers and sets placeholder values that
			// SetBrandSpecificData then overwrites.
			InitializeComponent();
			@params = GlobalInstallerParam.Param;
			SetBrandSpecificData(@params);
		}

		private void SetBrandSpecificData(InstallerParams @params)
		{
			// Falls back to LocalSystem when the parameters carry no account.
			serviceProcessInstaller.Account = @params.ServiceAccount.HasValue
				? @params.ServiceAccount.Value
				: ServiceAccount.LocalSystem;
			if (@params.CredentialsProvided)
			{
				serviceProcessInstaller.Username = @params.UserName;
				serviceProcessInstaller.Password = @params.Password;
			}

			// This is the same name that WindowsService.Setup assigns at run time, so the
			// installed service entry and the running service agree.
			serviceInstaller.ServiceName = BrandSettings.AppName + "SyncService";
			serviceInstaller.StartType = ServiceStartMode.Automatic;
			serviceInstaller.DisplayName = BrandSettings.AppName + " Synchronization service";
			serviceInstaller.Description =
				"Service from \"" + BrandSettings.AppName +
				"\" to keep files and folders in sync between multiple locations";
		}


		private void ServiceProcessInstaller_BeforeInstall(object sender, InstallEventArgs e)
		{
			base.OnBeforeInstall(e.SavedState);
			CreateEventSource();
		}

		private void CreateEventSource()
		{
			try
			{
				// Only the first EventLogInstaller among the service installer's children is
				// changed. If there is none, nothing is changed and no error is reported.
				foreach (var installer in serviceInstaller.Installers)
				{
					if (installer is EventLogInstaller eventLogInstaller)
					{
						eventLogInstaller.Source = source;
						eventLogInstaller.Log = logName;
						eventLogInstaller.UninstallAction = UninstallAction.Remove;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error installing Eventlog source " + ex.Message);
			}
		}

		private void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
			WriteFirstLog();
		}

		private void WriteFirstLog()
		{
			try
			{
				// Saveguard:
				Thread.Sleep(1000);

				// "." is the local machine, and the entry goes to the branded log under the source
				// registered before install.
				using (var eventLog = new EventLog(logName, ".", source))
				{
					eventLog.Source = source;
					eventLog.WriteEntry("SUCCESS: Installing service", EventLogEntryType.Information);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error installing Eventlog source " + ex.Message);
			}
		}

		private void ModifyAppConfig()
		{
			try
			{
				var execonfig = new ExeConfigurationFileMap
				{
					ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "Servicelog4net.config"
				};
				var config = ConfigurationManager.OpenMappedExeConfiguration(execonfig,
					ConfigurationUserLevel.None);

				var doc = new XmlDocument();
				doc.Load(config.FilePath);

				// set file logName
				doc.SelectSingleNode("//log4net/appender/param[@name='File']")
					.Attributes["value"].Value = BrandSettings.AppName + "SyncService.log";
				doc.SelectSingleNode("//log4net/appender/applicationName")
					.Attributes["value"].Value = BrandSettings.AppName + "SyncService";
				doc.SelectSingleNode("//log4net/appender/logName")
					.Attributes["value"].Value = BrandSettings.AppName + "ServiceLog";

				doc.Save(config.FilePath);

				ConfigurationManager.RefreshSection("log4net/appender");
			}
			catch (Exception ex)
			{
				log.Error("Modifying App configs failed", ex);
			}
		}
	}
}
