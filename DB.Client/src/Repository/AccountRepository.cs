/*
 * Looks up accounts in the roaming store by server user name, on the context its unit of work
 * shares.
 */
using System.Linq;
using DB.Data;

namespace DB.Client.Repository
{
    using Account = Entity.Account;

    /// <summary>
    /// Accounts of the roaming store.
    /// </summary>
    public class RoamingAccountRepository : global::DB.Repository.Repository<Account>
    {
        public RoamingAccountRepository(IBraberiaContext context) : base(context)
        {
        }

        /// <summary>
        /// Exact match on ServerUserName; null when no row matches, and an unspecified one of
        /// several when more than one does.
        /// </summary>
        public Account GetAccountByServerUserName(string serverUserName)
        {
            return Find(a => a.ServerUserName == serverUserName).FirstOrDefault();
        }
    }
}
