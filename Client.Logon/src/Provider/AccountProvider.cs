/*
 * Holds one account's identity, stored credentials and session token. Every property but Token is
 * set once by the constructor, and Token starts empty and can be changed only inside this
 * assembly.
 */
using System;

namespace Client.Logon.Provider
{
    public class AccountProvider
    {
        public System.Guid ID { get; private set; }
        public string Email { get; private set; }
        public string ServerUserName { get; private set; }
        public string Password { get; private set; }
        public string CryptKey { get; private set; }
        public string EncryptedClientCertificate { get; private set; } 
        public string Token { get; internal set; } = string.Empty;


        /// <summary>
        /// Password comes before serverusername here, unlike the property order.
        /// </summary>
        public AccountProvider(System.Guid id, string email, string password, string serverusername, string cryptKey, string encryptedClientCertificate)
        {
            ID = id;
            Email = email;
            Password = password;
            CryptKey = cryptKey;
            EncryptedClientCertificate = encryptedClientCertificate;
            ServerUserName = serverusername;
        }
    }
}
