/*
 * Turns single-letter commands into install, uninstall and reinstall runs and reports each outcome
 * as SUCCESS, CANCELLED or FAILED. One ExecuteCommand serves both the one-shot path, where Execute
 * runs each argument in turn, and the interactive loop, which reads lines until "q" or end of
 * input. Each action gets the result of Clone() on the parameters given to the constructor, and
 * exceptions from the actions become an InstallResult instead of propagating.
 */
using Service.installer.Actions;
using Service.installer.Params;
using System;
using System.Collections.Generic;

namespace Service.installer
{
    public class Installer
    {

        /// <summary>
        /// Letters that make CommandLine execute arguments directly; "h", "?" and "clear" work in
        /// ExecuteCommand but are not listed, so on their own they open the interactive console.
        /// </summary>
        internal static List<string> Actions = new List<string>
        {
            "i",
            "u",
            "r",
            "q"
        };

        private enum InstallResult
        {
            Success,
            Cancelled,
            Failed
        }

        private InstallerParams @params;

        public Installer(InstallerParams @params)
        {
            this.@params = @params;
        }

        private InstallResult Install()
        {
            try
            {
                // The field is never reassigned; InstallAction changes only the local it receives
                // by ref.
                var parameters = @params.Clone();
                InstallAction.Install(ref parameters);
                return InstallResult.Success;
            }
            catch (OperationCanceledException)
            {
                // A cancel at any prompt maps to Cancelled; other errors were already printed by
                // InstallAction.
                return InstallResult.Cancelled;
            }
            catch (Exception)
            {
                return InstallResult.Failed;
            }
        }

        private InstallResult Uninstall()
        {
            try
            {
                var parameters = @params.Clone();
                UninstallAction.Uninstall(ref parameters);
                return InstallResult.Success;
            }
            catch (OperationCanceledException)
            {
                return InstallResult.Cancelled;
            }
            catch (Exception)
            {
                return InstallResult.Failed;
            }
        }

        private InstallResult Reinstall()
        {
            // Only a cancelled uninstall stops the reinstall; a failed one still goes on to
            // Install.
            var uninstall = Uninstall();
            if(uninstall != InstallResult.Cancelled)
                return Install();

            return uninstall;
        }

        public void RunConsoleInstaller()
        {
            HelpAction.Help(true);

            Run();
        }

        /// <summary>
        /// Loops until "q" or the end of input. Exceptions are printed and the prompt repeats.
        /// </summary>
        private void Run()
        {
            while (true)
            {
                try
                {
                    Console.Write("  => ");
                    var command = Console.ReadLine();
                    // ReadLine gives null at end of input, for example when piped commands run
                    // out, and that ends the loop.
                    if (command == null)
                        break;

                    // ExecuteCommand's false comes only from the "q" branch.
                    if (!ExecuteCommand(command))
                        break;
                }
                catch (Exception e)
                {
                    // Errors from ExecuteCommand itself, such as Console.Clear when output is
                    // redirected, are caught so the prompt keeps running.
                    Console.WriteLine("Error occured " + e.Message + " try again \r\n");
                }
            }
        }
        /// <summary>
        /// execute command args separated by space i.e. i u r h|? q
        /// </summary>
        /// <param name="args"></param>
        public void Execute(string[] args)
		{
            // Commands run in argument order, and no result stops the rest: "r u" reinstalls and
            // then uninstalls, while "q" ends the process before any later words.
            foreach (var command in args)
			{
                ExecuteCommand(command);
			}
		}

        /// <summary>
        /// Each test compares the whole string case-insensitively, so " i" with a space or
        /// "install" falls to the unmatched branch.
        /// </summary>
        private bool ExecuteCommand(string command)
        {
            if (command.ToLower() == "clear")
            {
                Console.Clear();
            }
            else if (command.ToLower() == "i")
            {
                switch (Install())
                {

                    case InstallResult.Success:
                        Console.WriteLine("Install [SUCCESS] press \"q\" to exit");
                        break;
                    case InstallResult.Cancelled:
                        Console.WriteLine("Install [CANCELLED] press \"q\" to exit");
                        break;
                    case InstallResult.Failed:
                        Console.WriteLine("Install [FAILED] press \"q\" to exit");
                        break;
                    default:
                        break;
                }
            }
            else if (command.ToLower() == "u")
            {
                switch (Uninstall())
                {

                    case InstallResult.Success:
                        Console.WriteLine("Uninstall [SUCCESS] press \"q\" to exit");
                        break;
                    case InstallResult.Cancelled:
                        Console.WriteLine("Uninstall [CANCELLED] press \"q\" to exit");
                        break;
                    case InstallResult.Failed:
                        Console.WriteLine("Uninstall [FAILED] press \"q\" to exit");
                        break;
                    default:
                        break;
                }
            }
            else if (command.ToLower() == "r")
            {
                switch (Reinstall())
                {
                    case InstallResult.Success:
                        Console.WriteLine("Reinstall [SUCCESS] press \"q\" to exit");
                        break;
                    case InstallResult.Cancelled:
                        Console.WriteLine("Reinstall [CANCELLED] press \"q\" to exit");
                        break;
                    case InstallResult.Failed:
                        Console.WriteLine("Reinstall [FAILED] press \"q\" to exit");
                        break;
                    default:
                        break;
                }
            }
            else if (command.ToLower() == "h" || command.ToLower() == "?")
            {
                HelpAction.Help(true);
            }
            else if (command.ToLower() == "q")
            {
                QuitAction.Quit();
                return false;
            }
            else
            {
                Console.WriteLine("Argument did not match \"i\", \"u\", \"r\", \"h|?\" or \"q\"\r\n");
            }

            return true;
        }
    }
}
