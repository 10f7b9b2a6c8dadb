/*
 * Adapts IClientAccounts to the IAccountIDProvider that permission updates take. It maps the
 * logged-on and logged-off accounts to their IDs, asking the accounts again at every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccessControl;

namespace Client.Accounts.Providers
{
    /// <summary>
    /// Reads the logged-on state live from the accounts at every call.
    /// </summary>
    public class ClientAccountIDProvider : IAccountIDProvider
    {
        private readonly IClientAccounts accounts;

        public ClientAccountIDProvider(IClientAccounts accounts)
        {
            this.accounts = accounts;
        }

        /// <summary>
        /// ToList takes a snapshot, so a later logon or logoff does not change a sequence already
        /// returned.
        /// </summary>
        public IEnumerable<Guid> GetLoggedOnAccountIDs()
        {
            return accounts.GetLoggedOnAccounts().Select(a => a.ID).ToList();
        }

        public IEnumerable<Guid> GetLoggedOffAccountIDs()
        {
            return accounts.GetLoggedOffAccounts().Select(a => a.ID).ToList();
        }
    }
}
