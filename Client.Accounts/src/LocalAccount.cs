/*
 * Holds the values read for one account known on this machine, as GetLocalAccounts returns them.
 * ClientAccounts turns it into a ClientAccount at load or into an AccountProvider for logon.
 */
using DB.Client;
using DB.Client.Entity.Local;
using DB.Client.UoW;
using Encryption;
using Logging;
using System;
using DBEntityClient = DB.Client.Entity;
namespace Client.Accounts
{
    public class LocalAccount
    {
        public Guid ID { get; private set; }
        public string Email { get; private set; }
        public string ServerUserName { get; private set; }
        /// <summary>
        /// ClientAccount reads this as the OS-encrypted saved password; empty means none is saved.
        /// </summary>
        public string Password { get; private set; }
        public string CryptKey { get; private set; }
        public string EncryptedClientCertificate { get; private set; }

        public LocalAccount(Guid id,
            string email,
            string password,
            string serverusername,
            string cryptKey,
            string encryptedClientCertificate)
        {
            ID = id;
            Email = email;
            Password = password;
            CryptKey = cryptKey;
            ServerUserName = serverusername;
            EncryptedClientCertificate = encryptedClientCertificate;
        }
    }
}
