/*
 * Supplies authentication details to the connection by turning each stored client account into an
 * AuthInfo. It also carries the web request timeout passed in by the container.
 */
namespace ClientConnection.Provider
{
  using System.Collections.Generic;
  using System.Linq;

  using Client.Accounts;

  using Connection.Auth;

  public class AuthInfoProvider : Connection.Providers.AuthInfoProvider
  {
    private IClientAccounts accounts;

    public AuthInfoProvider(IClientAccounts pAccounts, int pWebRequestTimeout)
    {
      this.accounts = pAccounts;

      this.WebRequestTimeOut = pWebRequestTimeout;
    }

    /// <summary>
    /// Builds a new list on each call, with one entry per account in the order GetAll yields them.
    /// No accounts gives an empty list.
    /// </summary>
    public override List<AuthInfo> GetAuthInfo()
    {
      return this.accounts.GetAll().Select(
          (account) =>
            {
              return new AuthInfo
                       {
                         UserName = account.ServerUserName, Token = account.Token
                       };
            }).ToList();
    }
  }
}
