using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Service.installer;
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
    }
}
