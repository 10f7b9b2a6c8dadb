/*
 * Defines how a Unity container is wired for workspace connections, either built fresh or supplied
 * by the caller.
 */
namespace ClientConnection.IOCContainers
{
  using Messaging.Client;

  using Unity;

  public interface IWorkspaceConnectionManagerContainer
  {
    IUnityContainer GetContainer(ClientInfo clientInfo);

    IUnityContainer GetContainer(IUnityContainer container, ClientInfo clientInfo);
  }
}
