/*
 * Runs one synced workspace vault inside the service. The constructor builds, in a fixed order,
 * the SQLite unit-of-work factory, the ignore rules, the local replica (through a Unity container
 * made for this vault), the periodic sync timer and the sync-problem handling, and then starts
 * indexing. Open starts the filesystem watcher, subscribes to remote workspace updates and to the
 * timer, waits for that indexing and requests a first sync; Close removes those subscriptions and
 * cancels any running sync. Each sync trigger shown (watcher, timer, remote update, open) goes
 * through Sync, which only schedules work on the Syncer. The path permission updater is shared
 * between vaults with the same workspace name through PermissionManager.
 */
using AccessControl;
using AccessControl.Client;
using AccessControl.Client.Path;
using Client.Accounts;
using Client.Ignores;
using Client.Problems.Sync;
using Client.Problems.Sync.Solution;
using Client.Vault;
using DB.Client;
using DB.Client.Entity;
using DB.Client.Entity.Local;
using DB.Client.UoW;
using DB.Client.UoW.Local;
using DB.Data.Connection;
using DB.Repository;
using IO;
using IO.filesystem;
using IO.filesystem.Settings;
using IO.Path;
using Logging;
using Logging.Targets;
using SoldeLor.Messaging.Messages.Action.Event;
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using SoldeLor;
using SoldeLor.Archive;
using SoldeLor.Cancellation;
using SoldeLor.Client;
using SoldeLor.Client.DB;
using SoldeLor.Client.EventSupply;
using SoldeLor.Client.Event;
using SoldeLor.Client.Events;
using SoldeLor.Client.Filter;
using SoldeLor.Client.Indexing;
using SoldeLor.Client.Replica;
using SoldeLor.Client.Syncing;
using SoldeLor.ClientEvent;
using SoldeLor.ClientReplica;
using SoldeLor.Event;
using SoldeLor.Events;
using SoldeLor.EventSuply;
using SoldeLor.FileSystem;
using SoldeLor.FilesystemChanges;
using SoldeLor.FilesystemChanges.Service;
using SoldeLor.Index;
using SoldeLor.Indexing;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using SoldeLor.Syncing.Scheduling;
using SoldeLor.Utils.Ioc;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Vault;
using Path = System.IO.Path;
using Workspace = DB.Client.Entity.Workspace;

namespace Client.Vault.Service
{
    /// <summary>
    /// Extends ClientVault by setting its LocalReplica, UnitOfWorkFactory, Ignores, SyncProblems,
    /// ClientInfo and Syncer from service-side resources.
    /// </summary>
    public class ServiceVault : ClientVault, IServiceVault
    {
        /// <summary>
        /// Set by Dispose so that a second call, or the finalizer after an explicit Dispose, does
        /// nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Created once in the constructor and kept for the vault's lifetime; Open and Cleanup only
        /// start and stop it and attach or detach its handler.
        /// </summary>
        private System.Timers.Timer _syncTimer;

        /// <summary>
        /// Null until the first Open; StartFileSystemWatcher replaces it whenever it is not
        /// running.
        /// </summary>
        private SoldeLor.FilesystemChanges.FileSystemWatcherWrapper _FSWatcherWrapper;

        private const string CALLER = "Vault";

        /// <summary>
        /// Task for the indexing started in the constructor; Open blocks on it.
        /// </summary>
        private readonly Task initialIndexing;

        private readonly IClientAccounts _accounts;
        private readonly IFilesystem _filesystem;
        private readonly IFilesystemSyncSettings _filesystemSyncSettings;

        public ServiceVault(VaultDescriptor pDescriptor, ISyncScheduler<IClientSyncInfo> pSyncScheduler, IClientAccounts pAccounts, IFilesystem filesystem, IFilesystemSyncSettings pFilesystemSyncSettings, string pLocalAppPath, string pLocationID, string pClientVersion) : base(pDescriptor)
        {
            Logger = pDescriptor.Logs;
            _accounts = pAccounts;
            _filesystem = filesystem;
            _filesystemSyncSettings = pFilesystemSyncSettings;

            // Logger comes from the descriptor, so a descriptor without logs fails here, before
            // any database or replica work.
            if (Logger == null)
                throw new ArgumentNullException("pLogger");

            // Order matters: the unit-of-work factory and the ignores must exist before
            // InitializeLocalReplica, whose initializer reads the factory's SQLite info and the
            // ignore patterns, and the replica must exist before InitializeSyncProblems passes it
            // to the solution factory and before ClientSyncInfo is built.
            InitializeUnitOfWork(pLocalAppPath);
            InitializeIgnores();
            InitializeLocalReplica(pLocationID);
            InitializeSyncTimer();
            InitializeSyncProblems(pLocationID, pClientVersion);
            ClientInfo = new ClientSyncInfo(WorkspaceName, WorkspaceLabel, LocalReplica, UnitOfWorkFactory, SyncProblems, Logger);
            Syncer = new Syncer<IClientSyncInfo>(ClientInfo, Logger.GetLog(LogTargets.SyncLog(WorkspaceName)), pSyncScheduler);
            // Indexing is started but not awaited, so the constructor returns while indexing may
            // still be running; Open waits for it before its first sync, which the replica would
            // refuse while indexing runs.
            initialIndexing = LocalReplica.Indexer.IndexAsync();
        }

        /// <summary>
        /// Runs only if Dispose was never called; with disposing false it skips the managed cleanup
        /// and only marks the vault disposed.
        /// </summary>
        ~ServiceVault()
        {
            Dispose(false);
        }

        /// <summary>
        /// The work runs on Task.Run because it blocks on initial indexing and may take time
        /// starting the watcher.
        /// </summary>
        public override async Task Open()
        {
            await Task.Run(() =>
            {
                applicationLog.Debug(ToString() + " Activate vault");
                StartFileSystemWatcher();

                applicationLog.Debug(ToString() + " Subscribe vault to events");
                // Removing the handlers before adding them keeps a repeated Open from subscribing
                // twice, which would schedule two syncs per event.
                WorkspaceUpdated.OnWorkspaceUpdated -= WorkspaceUpdated_OnWorkspaceUpdated;
                _syncTimer.Elapsed -= SyncTimer_Elapsed;
                WorkspaceUpdated.OnWorkspaceUpdated += WorkspaceUpdated_OnWorkspaceUpdated;
                _syncTimer.Elapsed += SyncTimer_Elapsed;
                // The timer starts before indexing is awaited, so a tick during indexing still
                // schedules a sync through the Syncer.
                _syncTimer.Start();
                // Null-conditional because the field is a Task that could be null; after the first
                // Open the completed task returns at once.
                initialIndexing?.Wait();
                Sync(CALLER, "Vault opened");
            });
        }

        /// <summary>
        /// Closing does not dispose anything: the timer, Syncer and watcher wrapper remain and a
        /// later Open reuses them.
        /// </summary>
        public override async Task Close()
        {
            await Task.Run(() =>
            {
                applicationLog.Debug(ToString() + " closing vault");
                Cleanup();
            });
        }

        /// <summary>
        /// Detaches the watcher and event sources, stops the sync timer (Open starts it again),
        /// then cancels any sync that is running.
        /// </summary>
        private void Cleanup()
        {
            StopFileSystemWatcher();
            WorkspaceUpdated.OnWorkspaceUpdated -= WorkspaceUpdated_OnWorkspaceUpdated;
            _syncTimer.Elapsed -= SyncTimer_Elapsed;
            _syncTimer.Stop();

            Syncer.CancelSync(CALLER, "Cleanup");
        }

        /// <summary>
        /// Finds the vault's data folder, builds a Unity container for it and stores the resolved
        /// replica in the base LocalReplica.
        /// </summary>
        public void InitializeLocalReplica(string pLocationID)
        {
            applicationLog.Debug(ToString() + " Initialize local replica");

            var vaultDataPath = "";

            // The workspace record is read from the roaming database by name, but its replica
            // record comes from the local database by the workspace's LocalReplicaID.
            using (var roamingUnitOfWork = new ClientRoamingUnitOfWork())
            {
                Workspace workspace = roamingUnitOfWork.Workspaces.GetByName(WorkspaceName);

                if (workspace == null)
                {
                    // Returning here, or at the missing-replica check below, leaves LocalReplica
                    // as it was and skips building the container.
                    return;
                }

                using (var localUnitOfWork = new ClientLocalUnitOfWork())
                {
                    DB.Client.Entity.Local.LocalReplica localReplica = localUnitOfWork.LocalReplicas.Get(workspace.LocalReplicaID);

                    if (localReplica == null)
                    {
                        return;
                    }
                    vaultDataPath = localReplica.PreferredPath;
                }
            }

            // UnitOfWorkFactory must already be a ClientUnitOfWorkFactory; GetInitializer reads
            // its SqlLiteInfo.
            var initializer = GetInitializer(WorkspaceName, vaultDataPath, pLocationID, UnitOfWorkFactory as ClientUnitOfWorkFactory);

            IClientLocalReplica clientLocalReplica = GetClientLocalReplicaContainer(Logger, WorkspaceName, vaultDataPath, initializer, _accounts, _filesystem, _filesystemSyncSettings).Resolve<IClientLocalReplica>();

            // InitialiseFileSystemActions is called only when the resolved replica is the concrete
            // ClientLocalReplica.
            if (clientLocalReplica is ClientLocalReplica)
            {
                ((ClientLocalReplica)clientLocalReplica).InitialiseFileSystemActions();
            }

            base.LocalReplica = clientLocalReplica;
        }

        /// <summary>
        /// Each workspace gets its own SQLite file in an Archives folder under the local
        /// application path.
        /// </summary>
        private void InitializeUnitOfWork(string pLocalAppPath)
        {
            var archivesBasePath = Path.Combine(pLocalAppPath, "Archives");
            // Example on Windows: pLocalAppPath "C:\App" and WorkspaceName "Docs" give
            // "C:\App\Archives\Docs.db".
            var sqlLiteInfo = new SqliteInfo(String.Format("{0}{1}{2}.db", archivesBasePath, Path.DirectorySeparatorChar, WorkspaceName));
            base.UnitOfWorkFactory = new ClientUnitOfWorkFactory(sqlLiteInfo);
        }

        /// <summary>
        /// Collects everything the local replica needs into one initializer;
        /// GetClientLocalReplicaContainer registers it and its filter in the container.
        /// </summary>
        private ClientLocalReplicaInitializer GetInitializer
            (
              string pWorkspaceName
            , string pVaultDataPath
            , string pLocationID
            , ClientUnitOfWorkFactory unitOfWorkFactory
            )

        {
            // Guarantees a trailing separator so the temp path below becomes a subfolder:
            // "D:\Data" and "D:\Data\" both give "D:\Data\".
            var dataPathWithSeparator = pVaultDataPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? pVaultDataPath
                    : pVaultDataPath + Path.DirectorySeparatorChar.ToString();

            // User ignores enter the filter as regex patterns, system ignores as their
            // filesystem-watcher patterns; Ignores must be set beforehand.
            var userIgnores = base.Ignores.GetUserIgnores().Select(i => i.GetRegexPattern()).ToList();
            var systemIgnores = base.Ignores.GetSystemIgnores().Select(i => i.FSWatcherPattern).ToList();

            var fileSystem = new FileSystem();

            // TempDirectoryPath for "D:\Data" becomes "D:\Data\.Sync\" on Windows. new Guid throws
            // FormatException when pLocationID is not a GUID string.
            return new ClientLocalReplicaInitializer
            {
                Info = unitOfWorkFactory.SqlLiteInfo,
                Root = fileSystem.DirectoryInfo.FromDirectoryName(pVaultDataPath),
                LocationId = new Guid(pLocationID),
                WorkspaceName = pWorkspaceName,
                Filter = new PathFilter(systemIgnores, userIgnores),
                TempDirectoryPath = string.Format("{0}.Sync{1}", dataPathWithSeparator, Path.DirectorySeparatorChar),
                UnitOfWorkFactory = unitOfWorkFactory
            };
        }

        /// <summary>
        /// Builds the container that wires the local replica. Every registration except the logger
        /// is given a ContainerControlledLifetimeManager, so each service resolved from this
        /// container is created once and shared.
        /// </summary>
        private IUnityContainer GetClientLocalReplicaContainer(LogGroup logger, string pWorkspaceName, string pVaultDataPath, ClientLocalReplicaInitializer initializer, IClientAccounts pAccounts, IFilesystem pFilesystem, IFilesystemSyncSettings pFilesystemSyncSettings)
        {
            var container = new UnityContainer();

            container.RegisterInstance<ISqlLiteInfo>(initializer.Info, new ContainerControlledLifetimeManager());

            // Factory registrations run only when resolved, so a factory may name services
            // registered further down, as long as they are registered before the first Resolve.
            container.RegisterFactory<IIndexer>
            (c => new ClientIndexer
                   (
                    container.Resolve<LogGroup>()
                   , container.Resolve<IRootNode>()
                   , container.Resolve<IArchive>()
                   , pWorkspaceName
                   , container.Resolve<IIndexInfo>()
                   , container.Resolve<SoldeLor.Client.Filter.IPathFilter>()
                   , container.Resolve<IPathFactory>()
                   , container.Resolve<IPathsToIndex>()
                   , container.Resolve<IReplicaChanges>()
                   , container.Resolve<ISqlLiteInfo>()
                   , container.Resolve<IFileSystemActionsNew>()
                   ), new ContainerControlledLifetimeManager());

            container.RegisterFactory<IArchive>
                      (c => new ClientArchive
                            (
                             container.Resolve<IRootNode>()
                            , pWorkspaceName
                            , container.Resolve<ISqlLiteInfo>()
                            ), new ContainerControlledLifetimeManager());

            container.RegisterFactory<IPathsToIndex>
                      (c => new PathsToIndex(container.Resolve<ISqlLiteInfo>()),
                          new ContainerControlledLifetimeManager());

            container.RegisterFactory<IUnhandledEvents>
                      (c => new UnhandledEvents(container.Resolve<ISqlLiteInfo>()),
                          new ContainerControlledLifetimeManager());

            container.RegisterFactory<IIgnoredEvents>
                      (c => new IgnoredEvents(container.Resolve<ISqlLiteInfo>()),
                          new ContainerControlledLifetimeManager());
            
            container.RegisterFactory<IReplicaSettings>
            (c => new ClientReplicaSettings(pWorkspaceName),
                new ContainerControlledLifetimeManager());
            
            // IReplicaChanges resolves to the same ClientReplicaChanges instance as
            // IClientReplicaChanges.
            container.RegisterFactory<IReplicaChanges>
            (c => container.Resolve<IClientReplicaChanges>(),
                new ContainerControlledLifetimeManager());

            container.RegisterFactory<IClientReplicaChanges>
            (c => new ClientReplicaChanges
                   (
                    container.Resolve<IClientReplicaEvents>()
                  , container.Resolve<SoldeLor.Client.Filter.IPathFilter>()
                  , container.Resolve<IIgnoredEvents>()
                  , container.Resolve<IUnhandledEvents>()
                  , pWorkspaceName
                   ),
                new ContainerControlledLifetimeManager());

            container.RegisterFactory<IFileSystemActionsNew>
            (c => new FilesystemActionsNew
                  (
                   container.Resolve<IRootNode>()
                   , container.Resolve<IFileSystem>()
                   , container.Resolve<IPathFactory>()),
            new ContainerControlledLifetimeManager());

            // An updater already held for this workspace name is reused; otherwise a new one is
            // created lazily on first resolve.
            if (PermissionManager.Instance.TryGetPermissionUpdater(pWorkspaceName, out IPathPermissionUpdater existingUpdater))
            {
                container.RegisterInstance(existingUpdater, new ContainerControlledLifetimeManager());
            }
            else container.RegisterFactory<IPathPermissionUpdater>
                        (c => new PathPermissionUpdater(pWorkspaceName
                                                                , container.Resolve<IRelativePathFactory>()
                                                                , container.Resolve<IAccountIDProvider>()
                                                                , 2),
                         new ContainerControlledLifetimeManager());

            var fileSystem = new FileSystem();

            // ILocalRootNode and IRootNode each get a LocalRootNode built on the same root
            // directory.
            var root = fileSystem.DirectoryInfo.FromDirectoryName(pVaultDataPath);
            var localRoot = new LocalRootNode(root);
            container.RegisterInstance<ILocalRootNode>(localRoot, new ContainerControlledLifetimeManager());
            container.RegisterInstance<IRootNode>(new LocalRootNode(root), new ContainerControlledLifetimeManager());
            // The path factory comes from the global SoldeLor container, with its "root" parameter
            // set to this vault's root path.
            container.RegisterFactory<IPathFactory>
                (c => SoldelorContainer.Get().Resolve<IPathFactory>
                     (new ParameterOverride("root", container.Resolve<IRootNode>().Path)),
                 new ContainerControlledLifetimeManager());
            
            container.RegisterFactory<IRelativePathFactory>
                (c => GlobalPathFactory.GetRelative(),
                 new ContainerControlledLifetimeManager());

            container.RegisterInstance<IAccountIDProvider>(new Client.Accounts.Providers.ClientAccountIDProvider(pAccounts), new ContainerControlledLifetimeManager());
            container.RegisterInstance<IFilesystem>(pFilesystem, new ContainerControlledLifetimeManager());
            container.RegisterInstance<IFilesystemSyncSettings>(pFilesystemSyncSettings, new ContainerControlledLifetimeManager());
            container.RegisterType<IClientReplicaEvents, ClientReplicaEvents>(new ContainerControlledLifetimeManager());
            container.RegisterType<IClientLocalReplica, ClientLocalReplica>(new ContainerControlledLifetimeManager());
            container.RegisterType<IIndexInfo, ClientIndexInfo>(new ContainerControlledLifetimeManager());
            container.RegisterInstance<IFileSystem>(new FileSystem(), new ContainerControlledLifetimeManager());
            container.RegisterInstance<SoldeLor.Client.Filter.IPathFilter>(initializer.Filter, new ContainerControlledLifetimeManager());
            container.RegisterInstance(initializer, new ContainerControlledLifetimeManager());
            container.RegisterInstance(logger);

            // All registrations the replica's construction can need must precede this call; it is
            // the first resolve that builds the object graph.
            var localReplica = container.Resolve<IClientLocalReplica>();
            // Only what is resolved after this line can receive the replica as ILocalReplica, and
            // it gets this same instance.
            container.RegisterInstance<ILocalReplica>(localReplica, new ContainerControlledLifetimeManager());

            // The event supplier writes to the workspace's sync log rather than to the passed
            // logger.
            localReplica.InitializeEventSupply(new ClientEventSupplier(localReplica, LogManager.GetNamedLogger(LogTargets.SyncLog(pWorkspaceName))));
            // Resolving the updater here also builds its relative path factory and account
            // provider; its access filter is activated before it is stored in PermissionManager.
            var pathPermissionUpdater = container.Resolve<IPathPermissionUpdater>();
            pathPermissionUpdater.ActivateAccessFilter(container.Resolve<IPathFactory>(), container.Resolve<IFilesystem>(), container.Resolve<IFilesystemSyncSettings>());
            PermissionManager.Instance.AddUpdaterIfNotExists(pWorkspaceName, pathPermissionUpdater);
            return container;
        }

        /// <summary>
        /// Reads the workspace's storage API URL from the roaming database and builds the
        /// sync-problem handling on top of the already created LocalReplica and Ignores.
        /// </summary>
        private void InitializeSyncProblems(string pLocationID, string pClientVersion)
        {
            var storageApiUrl = "";
            using (var roamingUnitOfWork = new ClientRoamingUnitOfWork())
            {
                storageApiUrl = roamingUnitOfWork.Workspaces.GetByName(WorkspaceName).StorageApiUrl;
            }

            var solutionInfoProvider = new SyncProblemSolutionInfoProvider(WorkspaceName, pLocationID, pClientVersion, storageApiUrl, _accounts, Ignores);
            SyncProblems = new ClientSyncProblems(new ClientSyncProblemSolutionFactory(LocalReplica, solutionInfoProvider, Logger));
        }

        /// <summary>
        /// Must run before InitializeLocalReplica, whose filter is built from these ignores.
        /// </summary>
        private void InitializeIgnores()
        {
            Ignores = new ClientIgnores(WorkspaceName, new SystemIgnores());
        }

        /// <summary>
        /// Exceptions are logged as fatal and rethrown, so Open fails when the watcher cannot
        /// start.
        /// </summary>
        private void StartFileSystemWatcher()
        {
            try
            {
                applicationLog.Debug(ToString() + " Start file system watcher ");

                // A watcher that is already running is kept. Otherwise a new wrapper replaces the
                // old one, which is released, and is subscribed to SyncRequired.
                if (_FSWatcherWrapper != null && _FSWatcherWrapper.IsRunning)
                    return;

                _FSWatcherWrapper?.Dispose();
                // Uses LocalReplica, so it depends on InitializeLocalReplica having set it.
                _FSWatcherWrapper = new ServiceFilesystemWatcherWrapper(LocalReplica, 3);
                _FSWatcherWrapper.Initialize();
                _FSWatcherWrapper.SyncRequired += OnFSWatcherWrapperSyncRequired;

                _FSWatcherWrapper.Start();
            }
            catch (Exception e)
            {
                applicationLog.Fatal(ToString() + " Fatal errors starting file system watcher", e);
                throw;
            }
        }

        /// <summary>
        /// Stops but keeps the wrapper; because it is then not running, the next
        /// StartFileSystemWatcher disposes it and creates a new one.
        /// </summary>
        private void StopFileSystemWatcher()
        {
            if (_FSWatcherWrapper == null)
                return;

            try
            {
                if (_FSWatcherWrapper.IsRunning)
                    _FSWatcherWrapper.Stop();
            }
            catch (Exception e)
            {
                applicationLog.Fatal(ToString() + " Fatal errors stopping file system watcher", e);
                throw;
            }
        }

        /// <summary>
        /// Raised by the watcher wrapper; like the other triggers it only schedules a sync.
        /// </summary>
        private void OnFSWatcherWrapperSyncRequired(object sender, EventArgs e)
        {
            Console.WriteLine("FSWatcher reported changes for vault [" + WorkspaceName + " , " + WorkspaceLabel + "] - will sync");
            Sync(CALLER, "Filesystem changes");
        }

        /// <summary>
        /// Builds the periodic timer from the replica's AutoSyncInterval in minutes, falling back
        /// to 5 when the workspace or replica record is missing.
        /// </summary>
        private void InitializeSyncTimer()
        {
            applicationLog.Debug(ToString() + " initialize sync timers");

            int syncInterval = 5;

            using (var roamingUnitOfWork = new ClientRoamingUnitOfWork())
            {
                Workspace workspace = roamingUnitOfWork.Workspaces.GetByName(WorkspaceName);
                if (workspace != null)
                {
                    // Unlike InitializeLocalReplica, this reads the replica record from the
                    // roaming database.
                    DB.Client.Entity.LocalReplica localReplica = roamingUnitOfWork.LocalReplicas.Get(workspace.LocalReplicaID);
                    if (localReplica != null)
                    {
                        syncInterval = localReplica.AutoSyncInterval;
                    }
                }
            }

            // Minutes to milliseconds: the default 5 gives 5 * 60 * 1000 = 300000.
            int syncIntervalMilliseconds = syncInterval * 60 * 1000;

            // System.Timers.Timer throws ArgumentException for an interval of zero or less, so an
            // AutoSyncInterval of 0 fails the constructor. The timer repeats by default and raises
            // Elapsed on a thread-pool thread.
            _syncTimer = new System.Timers.Timer(syncIntervalMilliseconds);
        }

        private void WorkspaceUpdated_OnWorkspaceUpdated(object sender, WorkspaceUpdatedEventArgs e)
        {
            // The event source is shared, so only data updates for this vault's workspace name
            // trigger a sync.
            if (e.Message.UpdatedType == SoldeLor.Messaging.Enum.WorkspaceUpdatedType.DataUpdated && e.Message.WorkspaceName == WorkspaceName)
            {
                applicationLog.Debug(ToString() + " Received WorkspaceUpdated event message for vault [" + WorkspaceName + " , " + WorkspaceLabel + "] - will sync");
                Sync(CALLER, "Remote workspace updated");
            }
        }

        /// <summary>
        /// Fires every interval while the timer runs, whether or not anything changed.
        /// </summary>
        private void SyncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("SyncTimer elapsed for vault [" + WorkspaceName + " , " + WorkspaceLabel + "] - will sync");
            Sync(CALLER, "Sync timer elapsed");
        }

        /// <summary>
        /// Only schedules; the Syncer decides when the sync runs.
        /// </summary>
        public override void Sync(string caller, string reason) => Syncer.ScheduleSync(caller, reason);

        /// <summary>
        /// Cancels the watcher wrapper first; its failures are only logged at debug level, and the
        /// base cancel always runs through finally.
        /// </summary>
        protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
        {
            try
            {
                _FSWatcherWrapper?.Cancel(info);
            }
            catch (Exception e)
            {
                applicationLog?.Debug(info.ToString() + " failed to cacel FSWatcherWrapper in vault:" + WorkspaceName, e);
            }
            finally
            {
                base.DoCancel(confirmCancel, info);
            }
        }

        /// <summary>
        /// The flag makes repeated calls do nothing; base.Dispose is reached only on the first
        /// call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Managed resources are released only on an explicit Dispose, not from the finalizer.
            if (disposing)
            {
                // The static event would keep this vault alive.
                WorkspaceUpdated.OnWorkspaceUpdated -= WorkspaceUpdated_OnWorkspaceUpdated;
                _syncTimer?.Dispose();
                Syncer?.Dispose();
                _FSWatcherWrapper?.Dispose();
            }

            disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Used as the prefix of every application log line this class writes.
        /// </summary>
        public override string ToString()
        {
            return "Workspace: [label:" + WorkspaceName + "], [Name:" + WorkspaceLabel + "]";
        }
    }
}
