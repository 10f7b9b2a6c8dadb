/*
 * Implements the WCF logon operation. The password is encrypted with the OS credential and logged
 * on through LogonController, and on success the account is remembered.
 */
using System.Linq;
using System.Security.Principal;
using Logging;
using Service.Logging.NLog;

namespace Service.windows.Wcf
{
	public class AuthContract : datacontracts.IAuthContract
	{
		private static readonly ILog log = LogManager.GetClassLogger(typeof(AuthContract));

		Client.Logon.LogonController logonController = new Client.Logon.LogonController(log);

		public bool Logon(string username, string pass)
		{
			log.Debug("Debug message");

			log.Info("Info message");

			log.Warn("Warning message");

			log.Error("Error message");

			log.Fatal("Fatal message");
			
			// Single throws unless exactly one account comes back. An empty or null token returns
			// false and stores nothing.
			var account = logonController.LogonAccounts(new[] { new Client.Logon.Provider.AccountProvider(System.Guid.Empty, username, Encryption.Crypter.encryptWithOSCredential(pass), username, null, null) }).Single();
			if (string.IsNullOrEmpty(account.Token))
				return false;
			RememberedAccount.Store(username, account.Password, account.Token);
			return true;
		}
	}
}
