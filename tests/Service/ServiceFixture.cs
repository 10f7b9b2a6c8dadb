using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using DB.Client.UoW.Local;
using DB.Data.Connection;
using Service.datacontracts;
using SoldeLor.Stubs.Controller;

namespace SoldeLor.Tests.Service
{
    /// <summary>
    /// Service.windows.exe started as its README says: the controller stand-in with one account
    /// and one workspace and the sync server stand-in, on free ports that the service's settings
    /// (ApiUrl, HostPort in its local DB) name, then mono-service with its own HOME (so its
    /// databases, logs and workspace folder are fresh; its WCF ports are those of its config).
    /// Disposing sends SIGTERM to the pid in the lock file.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const string Email = "ann@example.com";
        public const string Password = "secret-1";
        public const string Workspace = "ws1";

        public string Root { get; }
        public string Home { get; }
        public string LockFile { get; }
        public string StorePath { get; }
        public ControllerServer Controller { get; }
        public Process SyncServer { get; }

        /// <summary>
        /// The workspace's folder on the sync server stand-in.
        /// </summary>
        public string ServerFolder => Path.Combine(Root, "server", Workspace);
        public int ServicePid { get; private set; }

        /// <summary>
        /// The folder the service syncs for the workspace.
        /// </summary>
        public string WorkspaceFolder => Path.Combine(Home, "SoldeLor", Workspace);

        /// <summary>
        /// The service's roaming store (accounts, workspaces, permissions).
        /// </summary>
        public string RoamingDb => Path.Combine(Home, ".config", "SoldeLor", "roaming.db");

        public ServiceFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "soldelor-service-" + Guid.NewGuid().ToString("N"));
            Home = Path.Combine(Root, "home");
            Directory.CreateDirectory(Home);
            LockFile = Path.Combine(Root, "service.lock");

            StorePath = Path.Combine(Root, "store.json");
            var apiPort = Ports.Free();
            ControllerStore.Change(StorePath, s =>
            {
                s.Port = apiPort;
                Program.AddAccount(s, Email, Password, "ann");
                return Program.AddWorkspace(s, Workspace, "Workspace 1", Email, $"http://127.0.0.1:{apiPort}/");
            });
            Controller = new ControllerServer(StorePath);
            Controller.Start();

            // A file on the server before the first open: the first sync is a full one.
            Directory.CreateDirectory(ServerFolder);
            File.WriteAllText(Path.Combine(ServerFolder, "before.txt"), "there before");
            var serverPort = Ports.Free();
            SyncServer = Process.Start(new ProcessStartInfo("mono", $"{Path.Combine(Bin, "SoldeLor.SyncServer.exe")} port={serverPort} root={Path.Combine(Root, "server")} store={StorePath}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            WaitFor(() => PortOpen(serverPort) ? "open" : null, 30);

            // The service's settings, where it keeps them: its local DB under its HOME.
            var localDb = Path.Combine(Home, ".local", "share", "SoldeLor", "local.db");
            Directory.CreateDirectory(Path.GetDirectoryName(localDb));
            using (var uow = new ClientLocalUnitOfWork(new SqliteInfo(localDb)))
            {
                uow.LocalSettings.GetOrUpdateSettingByName("ApiUrl", $"http://127.0.0.1:{apiPort}/");
                uow.LocalSettings.GetOrUpdateSettingByName("HostPort", serverPort.ToString());
                uow.LocalSettings.GetOrUpdateSettingByName("PollInterval", "2000");
                uow.Complete();
            }

            StartService();
            Sync.StartPersistantSync();
        }

        private static string Bin => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "bin"));

        /// <summary>
        /// build/bin linked into the test's folder with its own Service.windows.exe.config, whose
        /// endpoints are on free ports, so test runs side by side do not meet.
        /// </summary>
        private string ServiceBin()
        {
            var bin = Path.Combine(Root, "bin");
            if (Directory.Exists(bin))
                return bin;
            Process.Start("cp", $"-rs {Bin}/. {bin}").WaitForExit();
            var config = Path.Combine(bin, "Service.windows.exe.config");
            var text = File.ReadAllText(config);
            File.Delete(config);
            authPort = Ports.Free();
            syncPort = Ports.Free();
            File.WriteAllText(config, text.Replace("127.0.0.1:8482/", $"127.0.0.1:{authPort}/").Replace("127.0.0.1:8483/", $"127.0.0.1:{syncPort}/"));
            return bin;
        }

        public void StartService()
        {
            var bin = ServiceBin();
            var start = new ProcessStartInfo("mono-service", $"-l:{LockFile} -d:{bin} Service.windows.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = bin
            };
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            Process.Start(start).WaitForExit();

            ServicePid = int.Parse(WaitFor(() => File.Exists(LockFile) ? File.ReadAllText(LockFile).Trim() : null, 30));
            WaitFor(() => PortOpen(syncPort) ? "open" : null, 30);

            // The runtime (crypter, API) is set up 3 s after the start; the account logged on
            // through the service is remembered, so persistent sync keeps running with it.
            WaitFor(() => Auth.Logon(Email, Password) ? "on" : null, 60);
        }

        private int authPort, syncPort;

        public T Channel<T>(string name) =>
            new ChannelFactory<T>(new BasicHttpBinding(), $"http://127.0.0.1:{(name == "AuthContract" ? authPort : syncPort)}/{name}").CreateChannel();

        public IAuthContract Auth => Channel<IAuthContract>("AuthContract");
        public ISyncContract Sync => Channel<ISyncContract>("SyncContract");

        public static string WaitFor(Func<string> probe, int seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                string value = null;
                try { value = probe(); } catch (Exception) { }
                if (!string.IsNullOrEmpty(value))
                    return value;
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("Waited " + seconds + " s in vain");
                Thread.Sleep(250);
            }
        }

        private static bool PortOpen(int port)
        {
            try
            {
                using (var client = new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// SIGTERM to the pid in the lock file, as the README says; true when the service ended.
        /// </summary>
        public bool StopService() => Signal("TERM");

        // mono-service runs detached, so the process is watched through /proc, not as a child
        // (an ended one may linger as a zombie of this process).
        private bool Alive()
        {
            var stat = "/proc/" + ServicePid + "/stat";
            if (ServicePid == 0 || !File.Exists(stat))
                return false;
            var text = File.ReadAllText(stat);
            return text.Substring(text.LastIndexOf(')') + 2, 1) != "Z";
        }

        private bool Signal(string signal)
        {
            if (!Alive())
                return true;
            Process.Start("kill", "-" + signal + " " + ServicePid).WaitForExit();
            try
            {
                WaitFor(() => Alive() ? null : "ended", 30);
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!StopService())
                Signal("KILL");
            Controller.Dispose();
            if (!SyncServer.HasExited)
                SyncServer.Kill();
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }
}
