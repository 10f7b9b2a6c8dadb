using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using BelnoZo.Branding;
using Service.installer;
using Service.installer.Params;
using Xunit;

namespace SoldeLor.Tests.Installer
{
    public class ServiceinstallerTests
    {
        private static readonly CommandLine.ServiceAccountRestrictions AllowAll = new CommandLine.ServiceAccountRestrictions
        {
            Default = ServiceAccount.LocalService,
            Allowed = CommandLine.ServiceAccountRestrictions.GetAllowAllList()
        };

        /// <summary>
        /// Runs the installer with the given arguments and typed lines; fails if it does not end. The
        /// path is given because the test host has no entry assembly.
        /// </summary>
        private static string Run(string typed, params string[] args)
        {
            var output = new StringWriter();
            var oldOut = Console.Out;
            var oldIn = Console.In;
            Console.SetOut(output);
            Console.SetIn(new StringReader(typed));
            try
            {
                var run = Task.Run(() => new CommandLine().Run(args.Concat(new[] { "path=" + AppDomain.CurrentDomain.BaseDirectory }).ToArray(), AllowAll));
                Assert.True(run.Wait(10000), "the installer did not end");
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }

        [Fact]
        public void ArgumentInstall_InstallsServiceWindowsAndReportsFailedWithoutServiceManager()
        {
            var output = Run("", "I", "account=LocalService");

            Assert.Contains("service name = \"Service.windows.exe\"", output);
            // Mono has no ManagedInstallerClass.InstallHelper.
            Assert.Contains("Install [FAILED]", output);
        }

        [Fact]
        public void Prompt_EndOfInputEndsTheLoop()
        {
            var output = Run("h\n");

            Assert.Contains("Available arguments", output);
        }

        [Fact]
        public void Prompt_LetterDPicksLocalSystemAndCCancels()
        {
            var output = Run("i\nd\ny\ni\nc\n");

            Assert.Contains("to select LocalSystem press : d", output);
            Assert.Contains("No Credentials needed...", output);
            Assert.Contains("Install [CANCELLED]", output);
        }

        /// <summary>
        /// Job 12, as far as it runs without a service manager: the installer that InstallHelper
        /// finds in Service.windows.exe takes the account the installer's parameters carry (and
        /// LocalSystem when none or only half the credentials are given), under the name the
        /// service gives itself.
        /// </summary>
        [Fact]
        public void TheServicesProjectInstallerTakesTheInstallersAccount()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "bin", "Service.windows.exe"));
            var type = assembly.GetType("Service.windows.ProjectInstaller", true);
            Assert.True(type.GetCustomAttribute<RunInstallerAttribute>().RunInstaller);

            GlobalInstallerParam.Param = new InstallerParams { ServiceAccount = ServiceAccount.User, UserName = @".\svc", Password = "pw" };
            var installer = (System.Configuration.Install.Installer)Activator.CreateInstance(type);
            var process = installer.Installers.OfType<ServiceProcessInstaller>().Single();
            Assert.Equal(ServiceAccount.User, process.Account);
            Assert.Equal(@".\svc", process.Username);
            Assert.Equal(BrandSettings.AppName + "SyncService", installer.Installers.OfType<ServiceInstaller>().Single().ServiceName);

            GlobalInstallerParam.Param = new InstallerParams { UserName = @".\svc" };
            process = ((System.Configuration.Install.Installer)Activator.CreateInstance(type)).Installers.OfType<ServiceProcessInstaller>().Single();
            Assert.Equal(ServiceAccount.LocalSystem, process.Account);
            Assert.Null(process.Username);
        }
    }
}
