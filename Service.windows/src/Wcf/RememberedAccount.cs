using System;
using DB.Client.Account.UnitOfWork;
using DB.Client.UoW;
using Encryption;

namespace Service.windows.Wcf
{
    /// <summary>
    /// An account the service logged on through AuthContract is remembered on this machine
    /// (roaming record and local record with its OS-encrypted password and RememberMe), so
    /// persistent sync logs it on at every start.
    /// </summary>
    internal static class RememberedAccount
    {
        public static void Store(string email, string encryptedPassword, string token)
        {
            var access = new API.RequestFactory().Send<API.Response.RequestAccess>(new API.Request.RequestAccess(token));
            var info = new API.RequestFactory().Send<API.Account.AccountInfo>(new API.Request.GetAccountInfo(token, true, null));
            string id;
            using (var roaming = new ClientRoamingUnitOfWork())
            {
                var account = roaming.Accounts.GetAccountByServerUserName(access.AccountName);
                if (account == null)
                {
                    // Logged on with a password, so not through SAML.
                    account = new DB.Client.Entity.Account { ID = Guid.NewGuid().ToString(), ServerUserName = access.AccountName, SamlType = "None", AuthMethod = "Password" };
                    roaming.Accounts.Add(account);
                }
                account.Email = email;
                account.Confirmed = info.Confirmed;
                if (!string.IsNullOrEmpty(info.SSLTunnelCert))
                    account.ClientCertificate = Crypter.encryptWithOSCredential(info.SSLTunnelCert);
                roaming.Complete();
                id = account.ID.ToString();
            }

            using (var local = new ClientLocalAccountUnitOfWork())
            {
                var account = local.Accounts.Get(id) ?? local.Accounts.CreateAccount(new Guid(id));
                account.PwdEnc = encryptedPassword;
                account.RememberMe = true;
                local.Complete();
            }
        }
    }
}
