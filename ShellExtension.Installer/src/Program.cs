/*
 * Registers or unregisters a fixed set of shell extension assemblies with the .NET Framework 4
 * RegAsm tool, as chosen by the first command-line argument. Main checks for the tool, then
 * HandleInstall or HandleUninstall run RegAsm once per assembly through DoProcess, which waits for
 * the process to exit and throws on a nonzero exit code. Each run's output is copied line by line
 * to the console's output and error streams. A failure on one assembly sets the exit code to 1 and
 * moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ShellExtension.Installer
{
    class Program
    {
        /// <summary>
        /// Picks the Framework64 folder on a 64-bit OS and the Framework folder otherwise, so on
        /// 64-bit Windows this resolves to Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe under
        /// the Windows folder.
        /// </summary>
        static readonly string REGASM = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), string.Format("Microsoft.NET\\Framework{0}\\v4.0.30319\\RegAsm.exe", Environment.Is64BitOperatingSystem ? "64" : ""));

        /// <summary>
        /// Names are relative paths; the RegAsm process inherits this program's current directory,
        /// so the program has to run from the folder holding these assemblies.
        /// </summary>
        static IEnumerable<string> Overlays
        {
            get 
            {
                yield return "ShellExtension.Disconnected.dll";
                yield return "ShellExtension.Error.dll";
                yield return "ShellExtension.Ignored.dll";
                yield return "ShellExtension.InSync.dll";
                yield return "ShellExtension.Syncing.dll";
                yield return "ShellExtension.WaitingForSync.dll";
                yield return "ShellExtension.Locked.dll";
                yield return "ShellExtension.ContextMenu.dll";
            }
        }
        
        static void Main(string[] args)
        {
            // Only reports the problem and carries on; starting RegAsm later then throws for each
            // assembly, and that exception is caught there.
            if (!File.Exists(REGASM))
            {
                Console.WriteLine("ERROR RegAsm not found at {0}: .NET Framework 4 not properly installed!", REGASM);
                Console.Error.WriteLine("ERROR RegAsm not found at {0}: .NET Framework 4 not properly installed!", REGASM);
            }

            if (args.Length == 0)
            {
                ShowOptions();
            }
            else
            {
                // Stripping spaces, dashes and slashes at both ends lets "i", "-i", "/i" and "\i"
                // all match. Matching is case-sensitive, and any other argument does nothing.
                var arg = args[0].Trim(' ', '-', '\\', '/');
                switch (arg)
                {
                    case "i":
                        HandleInstall();
                        break;
                    case "u":
                        HandleUninstall();
                        break;
                }
            }
            // Blocks on console input on every path so the output stays visible.
            Console.Read();
        }

        static void HandleInstall()
        {
            foreach (var overlay in Overlays)
            {
                try
                {
                    using (var installProcess = new Process())
                    {
                        // Written without a newline, so RegAsm's first output line continues this
                        // line.
                        Console.Write("Installing {0}", overlay);
                        // /codebase stores the assembly's file path in the registry and /tlb also
                        // exports and registers a type library.
                        installProcess.StartInfo.Arguments = string.Format("{0} /register /tlb /codebase", overlay);
                        DoProcess(installProcess);
                    }
                }
                catch (Exception e)
                {
                    // Stays 1 even if later assemblies succeed.
                    Environment.ExitCode = 1;
                    Console.WriteLine(e);
                    Console.Error.WriteLine(e);
                }
            }
        }

        static void DoProcess(Process process)
        {
            process.StartInfo.Verb = "runas";
            process.StartInfo.FileName = REGASM;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.ErrorDataReceived += new DataReceivedEventHandler(exec_ErrorDataReceived);
            process.OutputDataReceived += new DataReceivedEventHandler(exec_DataReceived);
            process.EnableRaisingEvents = true;
            process.Start();
            // Both streams are read asynchronously after Start, so neither pipe can fill and stall
            // RegAsm while this thread waits for it to exit.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            // The caller's catch turns this into exit code 1 and a printed message.
            if (process.ExitCode != 0)
            {
                throw new Exception(string.Format("Unexpected result ({2}) from {0} {1}", process.StartInfo.FileName, process.StartInfo.Arguments, process.ExitCode));
            }
        }

        static void exec_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.Error.WriteLine(e.Data);
        }

        static void exec_DataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        static void HandleUninstall()
        {
            foreach (var overlay in Overlays)
            {
                try
                {
                    using (var uninstallProcess = new Process())
                    {
                        Console.Write("Uninstalling {0}", overlay);
                        // /u removes the registration that the install switches created.
                        uninstallProcess.StartInfo.Arguments = string.Format("/u {0}", overlay);
                        DoProcess(uninstallProcess);
                    }
                }
                catch (Exception e)
                {
                    Environment.ExitCode = 1;
                    Console.WriteLine(e);
                    Console.Error.WriteLine(e);
                }
            }
        }

        static void ShowOptions()
        {
            Console.WriteLine("(Un)Register tool for shell icon overlay");
            Console.WriteLine();
            Console.WriteLine("\tuse command:");
            Console.WriteLine("\t\\i: Install icon overlay handlers");
            Console.WriteLine("\t\\u: Uninstall icon overlay handlers");
            Console.WriteLine();
        }

    }
}
