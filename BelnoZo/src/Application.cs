/*
 * Configures the process once at startup and then runs the GUI. AppConfig.Config names the calling
 * thread, moves the working directory to the assembly's folder, installs the logger, and then
 * registers the Windows implementations into static holders and singletons. Application.Startup
 * calls Config first and shows a console when an argument asks for debug. It then writes every
 * workspace into the shell database, runs the GUI, and afterwards releases the shell request
 * handler and empties the database.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using Utils;
using Logging;
using Logging.NLog;
using SoldeLor.Syncing;
using SoldeLor.Client.Syncing;
using SoldeLor.Client.Syncing.Syncing;
using BelnoZo.Presentation;
using BelnoZo.Business;
using AccessControl.Client;
using Encryption;
using IO.Path;
using Encryption.OS.Win;
using BelnoZo.Business.Singletons;
using IO.filesystem.Watcher;
using IO.filesystem.windows.Watcher;
using IO.filesystem.windows.Path;
using IO.filesystem.windows;
using IO.filesystem.Monitor;
using IO.filesystem.windows.Monitor;
using IO.filesystem.Locking;
using IO.filesystem.windows.Locking;
using IO.filesystem.Settings;
using IO.filesystem.windows.Settings;
using IO.filesystem.Filesystem;
using Shell;


namespace BelnoZo
{
    class AppConfig
    {
        public void Config()
        {
            // Called from Main, so this names the STA thread that later runs the GUI.
            System.Threading.Thread.CurrentThread.Name = "GUI Thread";

            // The directory is changed before the logger and factories are set up, so relative
            // paths they use resolve against the assembly folder.
            SetWorkingDir();
            SetStaticObjects();
            SetFactories();
        }

        private static void SetWorkingDir()
        {
            // Hosted (as in the tests) there is no entry assembly; the client's own is in the same folder.
            string assembly = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
            Console.WriteLine("Program.cs Main: Assembly location: {0}", assembly);
            string directory = System.IO.Path.GetDirectoryName(assembly);
            // The directory can come back null or empty, and then the current directory is left
            // unchanged.
            if (!string.IsNullOrEmpty(directory))
            {
                Console.WriteLine(string.Format("Program.cs Main: Changing Current Working Directory To: {0}", directory));
                Directory.SetCurrentDirectory(directory);
            }
        }

        private static void SetStaticObjects()
        {
            // now set the logger by calling the initializer
            LogManager.ClassLoggerSetup(new NLogLogManagerClassLogInitializer());

        }

        private static void SetFactories()
        {
            Singleton<SyncManager>.Instance.Initialize(new ClientSyncList());

            Crypter.SetOSCredentialCrypter(new DataProtectionApiCrypter());

            // The relative path factory is a separate instance from the one given to
            // PermissionManager below.
            GlobalPathFactory.SetFactories(new WindowsRootlessPathFactory(), new WindowsRelativePathFactory());

            FilesystemWatcherFactory.Set<WindowsFilesystemWatcher>();

            WindowsFilesystem.Initialize();

            // This single instance is shared by the disk-space monitor, the lock factory, the
            // replica factory and ReplicaManager.
            WindowsFilesystem fs = new WindowsFilesystem();

            // Checks local disk space every minute; the threshold is reached at 90 percent used,
            // that is 10 percent free.
            var monitorSettings = new LocalDiskSpaceSettings()
            {
                ElapseInMinutes = 1,
                LocalDiskSpaceThresholdPercentage = 10
            };

            Filesystem.Init(fs);
            Singleton<LocalDiskSpaceMonitorManager>.Instance.Initialize(new WindowsLocalDiskSpaceMonitor(fs, monitorSettings));
            LockManager.Instance.Initialize(new WindowsLockedPathFactory(fs));

            LocalReplicaFactory.FileSystem = fs;
            ReplicaManager.Initialize(fs, new WindowsFilesystemSyncSettings());

            PermissionManager.Instance.Initialize(new WindowsRelativePathFactory());

            

        }

    }

    class Application
    {
        public void Startup(string[] args)
        {
            new AppConfig().Config();

            if (IfStartedWithDebugArgs(args))
            {
                ConsoleManager.Show();
            }

            // The shell database follows the client: written at start, emptied at exit; the menu
            // actions left by the extensions are carried out meanwhile.
            var shellDB = new DBWriter();
            // Every workspace the factory returns is written before the GUI starts.
            WorkspaceFactory.getInstance().GetAll().ForEach(shellDB.UpdateWorkspace);
            var shellRequests = new ShellRequests(shellDB);

            GUIManager.run();

            // Runs only after GUIManager.run returns; the request handler is released before the
            // database is emptied.
            shellRequests.Dispose();
            shellDB.Cleanup();
        }

        private static bool IfStartedWithDebugArgs(string[] args)
        {
            // Substring match under current-culture case rules, so "--Debug" or "nodebug" both
            // turn the console on; no arguments gives false.
            return args.Any(a => a.IndexOf("debug", StringComparison.CurrentCultureIgnoreCase) >= 0);
        }
    }
}
