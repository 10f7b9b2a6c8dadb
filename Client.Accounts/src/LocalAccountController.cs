using System;
using System.Collections.Generic;
using System.Linq;
using DB.Client.Account.UnitOfWork;
using Logging;

namespace Client.Accounts
{
    /// <summary>
    /// Builds LocalAccounts from the two stores: identity, key and certificate from the roaming
    /// record, the saved (OS-encrypted) password from this machine's record.
    /// </summary>
    public class LocalAccountController : ILocalAccountController
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(LocalAccountController));

        /// <summary>
        /// Every roaming account; one without a local record has no password.
        /// </summary>
        public List<LocalAccount> GetLocalAccounts()
        {
            var result = new List<LocalAccount>();
            try
            {
                using (var local = new ClientLocalAccountUnitOfWork())
                using (var roaming = new ClientRoamingAccountUnitOfWork())
                {
                    var passwords = local.Accounts.GetAllAccounts().ToDictionary(a => a.ID.ToString().ToLower(), a => a.PwdEnc);
                    foreach (var r in roaming.Accounts.GetAll())
                    {
                        passwords.TryGetValue(r.ID.ToString().ToLower(), out string password);
                        result.Add(new LocalAccount(new Guid(r.ID.ToString()), r.Email, password ?? "", r.ServerUserName, r.CryptKey, r.ClientCertificate));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Reading the local accounts failed", ex);
            }
            return result;
        }

        /// <summary>
        /// The accounts of this machine that keep their password (remember me) and have a
        /// roaming record.
        /// </summary>
        public List<LocalAccount> GetRememberMeLocalAccounts()
        {
            var result = new List<LocalAccount>();
            try
            {
                using (var local = new ClientLocalAccountUnitOfWork())
                using (var roaming = new ClientRoamingAccountUnitOfWork())
                {
                    foreach (var l in local.Accounts.GetAccountsWithRememberMe())
                    {
                        var r = roaming.Accounts.Get(l.ID.ToString());
                        if (r != null)
                            result.Add(new LocalAccount(new Guid(r.ID.ToString()), r.Email, l.PwdEnc, r.ServerUserName, r.CryptKey, r.ClientCertificate));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Reading the remembered accounts failed", ex);
            }
            return result;
        }
    }
}
