/*
 * Gives the base connection code the ClientInfo passed at construction, returning the stored value
 * unchanged on every call.
 */
namespace ClientConnection.Provider
{
  using Messaging.Client;

  public class ClientInfoProvider : Connection.Providers.ClientInfoProvider
  {
    private readonly ClientInfo clientInfo;

    public ClientInfoProvider(ClientInfo clientInfo)
    {
      this.clientInfo = clientInfo;
    }

    public override ClientInfo GetClientInfoSettings()
    {
      return this.clientInfo;
    }
  }
}
