/*
 * Logs accounts on by decrypting each stored password and sending a logon request, and logs them
 * out by clearing the token locally. The batch methods are lazy iterators over single-account
 * helpers, and the async forms run them on the thread pool and collect a list. Each account object
 * is changed in place and then returned.
 */
using Client.Logon.Provider;
using System.Collections.Generic;

using Logging;
using API.Request;
using Encryption;
using API.Response;
using System.Linq;
using System.Threading.Tasks;

namespace Client.Logon
{
    public class LogonController: ILogonController
    {
        private readonly ILog applicationLog;

        public LogonController(ILog applicationLog)
        {
            this.applicationLog = applicationLog;
        }

        /// <summary>
        /// Lazy: no logon happens until the result is enumerated, and enumerating it twice logs
        /// each account on twice.
        /// </summary>
        public IEnumerable<AccountProvider> LogonAccounts(IEnumerable<AccountProvider> pAccounts)
        {
            foreach (AccountProvider account in pAccounts)
                yield return LogonAccount(account);
        }

        public async Task<List<AccountProvider>> LogonAccountsAsync(IEnumerable<AccountProvider> pAccounts)
        {
            // ToList forces every logon inside the background task, so they run one after another
            // there and the caller gets the completed list.
            return await Task<List<AccountProvider>>.Run(() => { return LogonAccounts(pAccounts).ToList(); });
        }

        private AccountProvider LogonAccount(AccountProvider account)
        {
            applicationLog.Info($"Logon account {account.Email}");
            var password = Crypter.decryptWithOSCredential(account.Password);
            var logon = new API.RequestFactory().Send<API.Response.Logon>(new API.Request.Logon(account.Email, password));
            // Only Success counts as logged on; on any other status AuthToken is null, so the
            // account is left without a token.
            string result = logon.Status == API.Status.Success ? "Succeeded" : "Failed";
            applicationLog.Info($"Logon for account {account.Email} {result}");
            // Overwrites any earlier token with whatever the response carries.
            account.Token = logon.AuthToken;
            return account;
        }

        public IEnumerable<AccountProvider> LogoutAccounts(IEnumerable<AccountProvider> pAccounts)
        {
            foreach (AccountProvider account in pAccounts)
                yield return LogoutAccount(account);

        }

        public async Task<List<AccountProvider>> LogoutAccountsAsync(IEnumerable<AccountProvider> pAccounts)
        {
            return await Task<List<AccountProvider>>.Run(() => { return LogoutAccounts(pAccounts).ToList(); });
        }

        private AccountProvider LogoutAccount(AccountProvider account)
        {
            applicationLog.Info($"Logout account {account.Email}");
            // Only the local token is cleared; no request is sent.
            account.Token = string.Empty;
            return account;
        }

    }
}
