/*
 * Hosts the service's lifetime. Run does one-time process setup, starts a BusinessController on a
 * pool thread, then blocks on a wait handle until Stop releases it. Setup sets global factories,
 * builds a setup container, starts logging and applies the server's settings; each start then
 * builds a business container from that setup container. Stop, Cancel and Run share the
 * cancellation source, wait handle, start task and controller, and IsRunning decides whether Stop
 * has anything to do. An ExitException, whether thrown directly or inside an AggregateException,
 * is turned into the Exit event, which also relays the static BusinessController.Exit.
 */
using API;
using API.Response.Pipe;
using Client.Accounts;
using Client.Settings;
using Encryption;
using Encryption.OS.Win;
using IO.filesystem.Watcher;
using IO.filesystem.windows.Path;
using IO.filesystem.windows.Watcher;
using IO.Path;
using Logging;
using Logging.Targets;
using Messaging;
using BelnoZo.Branding;
using Service.Logging.NLog;
using Service.Runtime.Business.IOCContainer;
using Service.Runtime.Business.Providers;
using SSLTcpLib;
using SoldeLor;
using SoldeLor.Client.DB;
using SoldeLor.Client.Replica;
using SoldeLor.Client.Syncing.Syncing;
using SoldeLor.FileSystem;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using SoldeLor.Utils.Ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Unity.Injection;
using Connection.WebSocketSharp;
using Utils;
using IO.filesystem;
using Unity.Resolution;
using IO;
using Path = System.IO.Path;

namespace Service.Runtime.Business
{
    public class AppController
    {
        #region Constants

        /// <summary>
        /// Set only at the very end of Setup, so a Setup that throws runs again in full on the next
        /// Run; once set, every later start reuses the container built there.
        /// </summary>
        private bool setupCompleted;
        private const string CALLER = "AppController";

        #endregion Constants

        #region Properties

        public bool IsRunning { get; private set; }

        #endregion Properties

        #region Fields

        public event EventHandler Exit;

        private ISettings settings;
        /// <summary>
        /// Built once by Setup and kept; StartAsync refuses to run while it is null.
        /// </summary>
        private IUnityContainer setupContainer;
        /// <summary>
        /// Rebuilt from the setup container on every start and disposed if that start fails.
        /// </summary>
        private IUnityContainer businessContainer;
        private BusinessController controller;
        private readonly object syncRoot = new object();
        private CancellationTokenSource cancelSource;
        /// <summary>
        /// Created by each start and set by Stop to release the thread blocked in Run.
        /// </summary>
        AutoResetEvent waitHandle;
        private Task startTask;
        /// <summary>
        /// Upper bound on how long Stop waits for a start that is still under way before it stops
        /// the controller.
        /// </summary>
        private static readonly TimeSpan StartWaitOnStop = TimeSpan.FromSeconds(60);

        #endregion Fields

        #region Constructors

        public AppController()
        {
            // BusinessController.Exit is static, so this relays an exit from whichever business
            // controller raises it and keeps that controller as the sender.
            BusinessController.Exit += (o, e) => { Exit?.Invoke(o, e); };
        }

        #endregion Constructors

        #region Methods

        public void Run()
        {
            // A second Run while running returns at once instead of starting another controller;
            // the check and the set are one step, so two callers cannot both start.
            lock (syncRoot)
            {
                if (IsRunning)
                {
                    return;
                }

                IsRunning = true;
            }

            try
            {
                // A fresh source on each Run, since Stop and the failure path dispose the previous
                // one.
                cancelSource = new CancellationTokenSource();

                if (!setupCompleted)
                {
                    Setup();
                }

                // Wait wraps failures in AggregateException. Only ExitException inners raise Exit
                // here; other inners are swallowed and IsRunning stays true.
                // Task.Run hands the task out at once, so Stop can wait for a start under way.
                startTask = Task.Run(StartAsync);
                startTask.Wait();
                InternalRun();
            }
            catch (AggregateException ae)
            {
                foreach (Exception e in ae.InnerExceptions)
                {
                    if (e is ExitException)
                    {
                        Exit?.Invoke(this, new EventArgs());
                    }
                }
            }
            catch (ExitException)
            {
                Exit?.Invoke(this, new EventArgs());
            }
            catch (Exception)
            {
                // Any other failure clears the running flag and rethrows, so a later Run may try
                // again.
                cancelSource?.Dispose();
                IsRunning = false;
                throw;
            }
        }

        /// <summary>
        /// Per-user local data folder: LocalApplicationData combined with the brand's app name.
        /// Setup keeps the archive databases in its Archives subfolder.
        /// </summary>
        internal static string LocalDataPath
        {
            get => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandSettings.AppName);
        }

        /// <summary>
        /// Runs the blocking Run on a pool thread; the returned task completes only after Stop
        /// releases the wait handle or the start fails.
        /// </summary>
        public async Task RunAsync() => await Task.Run(() => { Run(); });

        /// <summary>
        /// Blocks the Run thread until Stop sets the handle; a null handle returns at once.
        /// </summary>
        private void InternalRun()
        {
            try
            {
                waitHandle?.WaitOne();
            }
            catch (ObjectDisposedException)
            {
                // Stop set and disposed the handle between the read and the wait: the run is over.
            }
        }

        public void Stop()
        {
            // Nothing to do unless Run has set IsRunning; a second Stop returns here because the
            // finally block has cleared it.
            if (!IsRunning)
            {
                return;
            }

            try
            {
                // Setting the handle first lets the blocked Run thread return; the handle is then
                // disposed and dropped so the next start creates its own.
                waitHandle?.Set();
                waitHandle?.Dispose();
                waitHandle = null;
                cancelSource?.Cancel();
                // A start still under way ends first (it stops at its next cancellation check),
                // so nothing it opens is left running after the stop.
                ((IAsyncResult)startTask)?.AsyncWaitHandle.WaitOne(StartWaitOnStop);
                // Stop comes before Dispose so the controller cancels and closes its workspaces,
                // syncer and poller before its resources go.
                controller?.Stop();
                controller?.Dispose();
                controller = null;
            }
            catch (AggregateException ae)
            {
                foreach (Exception e in ae.InnerExceptions)
                {
                    if (e is ExitException)
                    {
                        Exit?.Invoke(this, new EventArgs());
                    }
                }
            }
            catch (ExitException)
            {
                Exit?.Invoke(this, new EventArgs());
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs even when stopping throws, so IsRunning is always cleared and the
                // cancellation source released.
                cancelSource?.Dispose();
                IsRunning = false;
            }
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// Cancels the business controller and then the token, but neither clears IsRunning nor
        /// releases the wait handle, so Run keeps blocking until Stop.
        /// </summary>
        public void Cancel()
        {
            try
            {
                controller?.Cancel(new SoldeLor.Cancellation.CancellationInfo(CALLER, "Cancell"));
                cancelSource?.Cancel();
            }
            catch (AggregateException ae)
            {
                foreach (Exception e in ae.InnerExceptions)
                {
                    if (e is ExitException)
                    {
                        Exit?.Invoke(this, new EventArgs());
                    }
                }
            }
            catch (ExitException)
            {
                Exit?.Invoke(this, new EventArgs());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Global factories, crypter and message actions are set first. The setup container then
        /// supplies the settings, which the logger and the API client need before the server's
        /// settings are fetched.
        /// </summary>
        private void Setup()
        {
            try
            {
                Singleton<SyncManager>.Instance.Initialize(new ClientSyncList());

                ConnectionFactory.SetConnection<ConnectionProvider>();

                _ = Crypter.SetOSCredentialCrypter(new DataProtectionApiCrypter());
                GlobalPathFactory.SetFactories(new WindowsRootlessPathFactory(), new WindowsRelativePathFactory());
                FilesystemWatcherFactory.Set<WindowsFilesystemWatcher>();
                DBInfoFactory.Init(Path.Combine(LocalDataPath, "Archives"));
                _ = new MessageProvider().Load(new List<AssemblyName>() { new AssemblyName("SoldeLor.Messaging.Actions") });

                #region Initializing Plan B class instance provision

                // Named registrations choose a ClientLocalFileNode constructor by its argument
                // list: "info" takes the IRootNode constructor, "node_info" the root node plus
                // file info one, and "info_info" the node info, root node and file system one.
                IUnityContainer processContainer = SoldelorContainer.Get();

                processContainer.RegisterType<IFileSystemActions, ClientFileSystemActions>();
                processContainer.RegisterType<IPathFactory, WindowsPathFactory>();
                _ = processContainer.RegisterType<ILocalFileNode, ClientLocalFileNode>(
                    "info",
                    new InjectionConstructor(typeof(IRootNode)));
                _ = processContainer.RegisterType<ILocalFileNode, ClientLocalFileNode>(
                    "node_info",
                    new InjectionConstructor(typeof(IRootNode), typeof(System.IO.Abstractions.IFileInfo)));
                _ = processContainer.RegisterType<ILocalFileNode, ClientLocalFileNode>(
                    "info_info",
                    new InjectionConstructor(typeof(INodeInfo), typeof(IRootNode), typeof(System.IO.Abstractions.IFileSystem)));

                #endregion Initializing Plan B class instance provision

                IUnityContainer container = new SetupContainer().ConstructContainer();

                // Settings come first because both the log paths and the API address are read from
                // them.
                settings = container.Resolve<ISettings>();

                InitializeLogger(settings);

                ILog applicationLog = LogManager.GetNamedLogger(LogTargets.ApplicationLog);

                applicationLog.Info("Initialize API");
                Api.Initialize(settings.ApiUrl);

                var settingsApi = new API.Settings.SettingsApi(OSPlatform.Windows, BrandSettings.BrandingID);
                applicationLog.Info("Initialize settings");
                IEnumerable<Setting> settingsUpdate =
                    settingsApi.GetSettings().Select(kv => new Client.Settings.Setting(kv.Key, kv.Value));
                // Server-side values for this platform and brand are applied onto the settings
                // resolved from the container.
                settings.ApplyClientSettings(settingsUpdate);

                this.setupContainer = container;
                setupCompleted = true;
            }
            catch (AggregateException ae)
            {
                foreach (Exception e in ae.InnerExceptions)
                {
                    if (e is ExitException)
                    {
                        Exit?.Invoke(this, new EventArgs());
                    }
                }
            }
            catch (ExitException)
            {
                Exit?.Invoke(this, new EventArgs());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The service log file path comes from settings. The application log is a dedicated text
        /// log: a LogDirectory of C:\Logs gives C:\Logs\applicationlog.
        /// </summary>
        private void InitializeLogger(ISettings settings)
        {
            LogManager.Initialize(new ServiceNLogManagerInitializer(settings.DorneVioLogFile, 9, "DEBUG", 1000000));
            LogManager.NamedFactory.CreateDedicatedNamedTextLog(LogTargets.ApplicationLog, settings.LogDirectory + "\\applicationlog").Activate();
        }

        /// <summary>
        /// Precondition: Setup has succeeded. The wait handle is created before the business start,
        /// so after a start that does not fail, Run always has a handle to block on.
        /// </summary>
        private async Task StartAsync()
        {
            if (setupContainer == null)
            {
                throw new StartException("Appcontroller was not setup correctly. Call setup before calling other functions");
            }

            try
            {
                waitHandle = new AutoResetEvent(false);
                businessContainer = new BusinessContainer().ConstructContainer(setupContainer);
                this.controller = businessContainer.Resolve<BusinessController>();
                await controller.StartAsync(cancelSource.Token);
            }
            catch (AggregateException ae)
            {
                foreach (Exception e in ae.InnerExceptions)
                {
                    if (e is ExitException)
                    {
                        Exit?.Invoke(this, new EventArgs());
                    }
                }
            }
            catch (ExitException)
            {
                Exit?.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                waitHandle?.Set();
                waitHandle?.Dispose();
                waitHandle = null;
                this.controller?.Dispose();
                this.controller = null;
                businessContainer?.Dispose();
                businessContainer = null;
                throw new StartException("Appcontroller failed to start async.", e);
            }
        }

        #endregion Methods
    }
}
