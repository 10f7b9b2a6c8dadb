/*
 * Adapts the client accounts to the account info the API poller asks for. Each logged-on or
 * logged-off account becomes an AccountInfo carrying its email, its token and a matching logged-on
 * flag. BusinessController hands one of these to the poller when it starts the poller. The Select
 * is deferred, so each enumeration reads the accounts' state at that moment.
 */
using Accounts;
using API.Client.Providers;
using Client.Accounts;
using System.Collections.Generic;
using System.Linq;

namespace Service.Runtime.Business.Providers
{
    public class ServiceAccountInfoProvider : IAccountInfoProvider
    {
        #region Fields

        private IClientAccounts accounts;

        #endregion Fields

        #region Constructors

        public ServiceAccountInfoProvider(IClientAccounts accounts)
        {
            this.accounts = accounts;
        }

        #endregion Constructors

        #region Methods

        public IEnumerable<AccountInfo> GetLoggedOffAccountInfos()
        {
            return accounts.GetLoggedOffAccounts().Select(a => new AccountInfo
            {
                Email = a.Email,
                Token = a.Token,
                IsLoggedOn = false
            });
        }

        public IEnumerable<AccountInfo> GetLoggedOnAccountInfos()
        {
            return accounts.GetLoggedOnAccounts().Select(a => new AccountInfo
            {
                Email = a.Email,
                Token = a.Token,
                IsLoggedOn = true
            });
        }

        #endregion Methods
    }
}
