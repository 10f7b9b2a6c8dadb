/*
 * Declares the contract for logging a batch of accounts on or out, each in a form that yields
 * results and an async form returning a finished list.
 */
using Client.Logon.Provider;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Logon
{
    public interface ILogonController
    {
        IEnumerable<AccountProvider> LogonAccounts(IEnumerable<AccountProvider> accounts);
        Task<List<AccountProvider>> LogonAccountsAsync(IEnumerable<AccountProvider> accounts);
        IEnumerable<AccountProvider> LogoutAccounts(IEnumerable<AccountProvider> accounts);
        Task<List<AccountProvider>> LogoutAccountsAsync(IEnumerable<AccountProvider> accounts);
    }
}
