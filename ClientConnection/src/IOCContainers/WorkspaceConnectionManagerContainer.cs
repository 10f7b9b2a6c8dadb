/*
 * Registers the workspace connection types in a Unity container and returns it. The one-argument
 * overload creates an empty container and passes it to the two-argument overload, so both paths
 * get the same registrations. The client info is wrapped once and registered as an instance. The
 * auth info provider is built by a factory that resolves IClientAccounts when it runs, so that
 * container has to be able to resolve IClientAccounts by the time the provider is resolved.
 */
namespace ClientConnection.IOCContainers
{
  using Client.Accounts;

  using ClientConnection.Provider;
  using ClientConnection.Subscribe;

  using Connection.Auth;
  using Connection.Facotry;
  using Connection.Manager;
  using Connection.Providers;
  using Connection.Workspace.Manager;

  using Messaging.Client;

  using Unity;

  public class WorkspaceConnectionManagerContainer : IWorkspaceConnectionManagerContainer
  {
    /// <summary>
    /// Milliseconds, handed to the AuthInfoProvider.
    /// </summary>
    private const int WebRequestTimeout = 30000;

    public virtual IUnityContainer GetContainer(ClientInfo clientInfo)
    {
      IUnityContainer container = new UnityContainer();

      return this.GetContainer(container, clientInfo);
    }

    public virtual IUnityContainer GetContainer(IUnityContainer container, ClientInfo clientInfo)
    {
      var clientInfoProvider =
        new ClientConnection.Provider.ClientInfoProvider(clientInfo);

      // One WorkspaceConnectionManager is shared by every resolve from this container.
      container.RegisterSingleton<IWorkspaceConnectionManager, WorkspaceConnectionManager>();

      container.AddNewExtension<ExternalAuthConnectionManager>();
      container.AddNewExtension<ExternalPersistentConnectionManager>();

      // These registrations have no lifetime manager, so each resolve creates a new instance.
      container.RegisterType<IAuthorizer, Authorizer>();
      container.RegisterType<Connection.Workspace.Subscribe.IWorkspaceSubscriber, WorkspaceSubscriber>();
      container.RegisterType<IConnectionFactory, ConnectionFactory>();
      container.RegisterType<IProxySettingsProvider, ClientConnection.Provider.ProxySettingsProvider>();
      // The connection authenticates with every account the container's IClientAccounts holds.
      container.RegisterFactory<Connection.Providers.AuthInfoProvider>(
        c => new ClientConnection.Provider.AuthInfoProvider(c.Resolve<IClientAccounts>(), WebRequestTimeout));
      // Every resolve returns this same provider, which holds the caller's ClientInfo.
      container.RegisterInstance<IClientInfoProvider>(clientInfoProvider);

      return container;
    }
  }
}
