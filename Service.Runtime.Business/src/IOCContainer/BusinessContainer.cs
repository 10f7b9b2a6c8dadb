/*
 * Builds the Unity container the service's business layer runs on, taking settings and client info
 * from the setup container. The Windows filesystem is prepared globally first, then the pollers,
 * API facades, accounts, factories and syncer are registered, most as singletons, along with the
 * local instances. That container goes through the workspace connection manager, and the container
 * it returns gets the sync host and account-based auth before being returned.
 */
using Client.Settings;
using Client.Accounts;
using Client.Workspace;
using Client.Workspace.Acl;
using IO.Path;
using Logging;
using Logging.Targets;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Utils;
using Workspace;
using Workspace.Factory;
using API.Client.Polling;
using API.Account;
using API.Settings;
using API.Client;
using AccessControl.Client;
using IO.filesystem;
using IO.filesystem.Filesystem;
using IO.filesystem.windows;
using IO.filesystem.windows.Path;
using BelnoZo.Branding;
using Service.Workspace;
using Vault;
using Service.Runtime.Business.Factories;
using Client.Vault.Service;
using Client.Workspace.Factory;
using Client.Logon;
using SoldeLor.Syncing.Service;
using Messaging.Client;
using API.Workspace;

namespace Service.Runtime.Business.IOCContainer
{
    class BusinessContainer
    {
        /// <summary>
        /// Expects a setup container that already resolves ISettings and SetupController, as
        /// SetupContainer provides; the container returned may not be the one created here.
        /// </summary>
        internal IUnityContainer ConstructContainer(IUnityContainer setupContainer)
        {
            IUnityContainer container = new UnityContainer();

            //setup filesystem
            var filesystem = new WindowsFilesystem();
            // The static setup runs before the instance goes to Filesystem.Init, and the same
            // object is registered as IFilesystem below, so both routes share it.
            WindowsFilesystem.Initialize();

            Filesystem.Init(filesystem);

            ILog log = LogManager.GetNamedLogger(LogTargets.ApplicationLog);

            //our typically injected settings
            var settings = setupContainer.Resolve<ISettings>();
            // SetupController is a singleton in the setup container, so this client info comes
            // from that one instance and is later passed to the connection manager.
            var clientInfo = setupContainer.Resolve<SetupController>().GetClientInfo();

            log.Info("Construct business controller container");

            //construct our repository instances
            container.RegisterFactory<IApiPoller>(c => new ApiPoller(container.Resolve<IApi>(), settings.PollInterval / 1000d, settings.LocationId, settings.ClientVersion), new ContainerControlledLifetimeManager());
            // The poller factory above captures the container variable, so it resolves IApi from
            // whatever that variable holds when first used, and divides PollInterval by 1000, so
            // 30000 becomes 30.0; these mappings all lead to that one poller.
            container.RegisterType<IApiWorkspacePoller, IApiPoller>();
            container.RegisterType<IApiAccountPoller, IApiPoller>();
            container.RegisterType<ISettingsPoller, IApiPoller>();
            // These map to the ClientApi instance registered below; order does not matter, since
            // IApi is only resolved once both are in place.
            container.RegisterType<ISettingsApi, IApi>();
            container.RegisterType<IAccountApi, IApi>();
            container.RegisterType<IWorkspaceApi, IApi>();
            container.RegisterType<IAcls, Acls>(new ContainerControlledLifetimeManager());
            container.RegisterType<BusinessContainer, BusinessContainer>(new ContainerControlledLifetimeManager());
            // Registered under both the class and the interface; the interface maps to the class,
            // whose registration builds the one instance that both resolve to.
            container.RegisterType<ClientAccounts, ClientAccounts>(new ContainerControlledLifetimeManager());
            container.RegisterType<IClientAccounts, ClientAccounts>(new ContainerControlledLifetimeManager());

            //workspace factory
            container.RegisterType<IWorkspaceFactory<IServiceWorkspace<IServiceVault>, IServiceVault, IClientWorkspaceCreateDescriptor>, ServiceWorkspaceFactory>(
                new ContainerControlledLifetimeManager()
            );

            // No lifetime manager is given, so each resolve builds a new LogonController.
            container.RegisterType<ILogonController, LogonController>();
            container.RegisterType<IServiceSyncer, ServiceSyncer>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceWorkspaces<IServiceWorkspace<IServiceVault>, IServiceVault>, ServiceWorkspaces<IServiceWorkspace<IServiceVault>, IServiceVault>>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVaultFactory<IServiceVault>, ServiceVaultFactory<IServiceVault>>(new ContainerControlledLifetimeManager());

            //register our local instances
            container.RegisterInstance<ILog>(log, new ContainerControlledLifetimeManager());
            // Reuses the setup container's singleton settings, so both containers hand out the
            // same object.
            container.RegisterInstance<ISettings>(settings, new ContainerControlledLifetimeManager());

            container.RegisterInstance<IApi>(new ClientApi(settings.LocationId, settings.ClientVersion, OSPlatform.Windows, BrandSettings.BrandingID), new ContainerControlledLifetimeManager());
            container.RegisterInstance<IFilesystem>(filesystem, new ContainerControlledLifetimeManager());
            
            //get the connection manager container
            var connectionManagerContainer = new ClientConnection.IOCContainers.WorkspaceConnectionManagerContainer();

            // From here on, container is whatever the connection manager returns, and the resolves
            // below and the return value use it.
            container = connectionManagerContainer.GetContainer(container, clientInfo);

            // The persistent connection goes to the sync server the settings name and authorizes
            // with the tokens of the accounts.
            var connectionSettings = container.Resolve<Connection.Manager.PersistentConnectionSettings>();
            connectionSettings.HostName = settings.HostName;
            connectionSettings.Port = settings.HostPort;
            connectionSettings.Secure = settings.HostSecure;
            // The auth provider receives the singleton accounts instance from the updated
            // container.
            container.Resolve<Connection.Manager.ExternalAuthInfo>().Provider = new ClientConnection.Provider.AuthInfoProvider(container.Resolve<IClientAccounts>(), 60000);

            //initialize managers
            InitializeManager();
            return container;
        }


        /// <summary>
        /// Sets process-wide path factories and initializes the permission manager, each with its
        /// own new WindowsRelativePathFactory, after the container is built.
        /// </summary>
        private void InitializeManager()
        {
            GlobalPathFactory.SetFactories(new WindowsRootlessPathFactory(), new WindowsRelativePathFactory());

            PermissionManager.Instance.Initialize(new WindowsRelativePathFactory());
        }

    }
}
