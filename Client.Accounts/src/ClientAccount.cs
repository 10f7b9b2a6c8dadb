/*
 * Represents one account on the client, combining fields read from the roaming account store with
 * the unlocked client certificate and data key. The full constructor first reads trial,
 * confirmation, SAML and expiry fields from the store. Then, when a saved password exists, it
 * opens the stored certificate with that password and uses the certificate to decrypt the stored
 * data key, creating and saving a new key first if none was stored. The methods that change the
 * stored account each open their own unit of work, edit the row and commit with Complete; of
 * these, only UpdateAccount also copies the new values onto this object. A non-empty Token marks
 * the account as logged on.
 */
using Accounts;
using API.Account;
using Client.Accounts.Descriptor;
using Client.Logon.Provider;
using DB.Client;
using DB.Client.Account;
using DB.Client.Account.UnitOfWork;
using DB.Client.Repository;
using DB.Client.Repository.Local;
using DB.Client.UoW;
using DB.Repository;
using Encryption;
using Logging;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Client.Accounts
{
    public class ClientAccount : Account, IClientAccount
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(ClientAccount));
        /// <summary>
        /// The full constructor replaces the stored, certificate-encrypted value with the decrypted
        /// key, or with "" on any failure. With no saved password it keeps the value passed in.
        /// </summary>
        public string CryptKey { get; protected set; } = "";
        public bool IsTrial { get; protected set; }
        public DateTime? TrialExpDate { get; protected set; }
        /// <summary>
        /// Set by SetToken after a logon and cleared by ResetToken; IsLoggedOn and the logged-on
        /// and logged-off lists in ClientAccounts test only whether it is empty.
        /// </summary>
        public string Token { get; protected set; }
        public bool IsConfirmed { get; protected set; }
        public DateTime? ConfirmationTrialExpDate { get; protected set; }
        public SamlType SamlType { get; protected set; }
        public AuthMethod AuthMethod { get; protected set; }
        public DateTime? PasswordExpiryDstamp { get; protected set; }
        /// <summary>
        /// Holds the base64 PFX, encrypted with the OS credential. UpdateAccount replaces it for
        /// non-SAML accounts when the server's hash differs.
        /// </summary>
        public string EncryptedClientCertificate { get; protected set; } = "";
        /// <summary>
        /// Holds the saved password, encrypted with the OS credential. Empty means no saved
        /// password, and then the constructor loads no certificate.
        /// </summary>
        public string EncryptedPassword { get; protected set; }

        public bool IsLoggedOn => !string.IsNullOrEmpty(Token);

        /// <summary>
        /// Its private key encrypts and decrypts CryptKey. It is set only in the full constructor
        /// and stays null when there is no saved password or the PFX cannot be opened.
        /// </summary>
        protected X509Certificate2 clientCertificate { get; set; }

        protected string passwordSalt;

        /// <summary>
        /// Sets identity only: it does not read the store, loads no certificate and leaves CryptKey
        /// as "".
        /// </summary>
        public ClientAccount(Guid id, string pEmail, string pServerUserName) : base(id, pEmail, pServerUserName)
        {
        }

        public ClientAccount(Guid id,
            string email, string password,
            string serverUserName, string cryptKey,
            string encryptedClientCertificate) : base(id, email, serverUserName)
        {
            EncryptedPassword = password;
            CryptKey = cryptKey;
            EncryptedClientCertificate = encryptedClientCertificate;
            // Runs before the certificate steps, so trial and SAML fields are set even when those
            // steps return early or throw.
            LoadFromDB();
            try
            {
                //==============
                // Get Password
                //==============
                if (string.IsNullOrEmpty(EncryptedPassword)) return; // No saved password => no client cert

                // A saved password with no certificate is treated as an error, so the catch below
                // clears CryptKey.
                if (string.IsNullOrEmpty(encryptedClientCertificate))
                    throw new System.Security.Cryptography.CryptographicException("Account doesn't have an open certificate (invalid password?)!");

                // Get unencrypted client certificate
                var pfxData = Convert.FromBase64String(Crypter.decryptWithOSCredential(encryptedClientCertificate));
                // The PFX password is derived from the OS-decrypted saved password with
                // Crypter.ShortMD5; it is not the password itself. This is the same call
                // UpdateAccount uses to hash certificates.
                var pwd = Crypter.ShortMD5(Crypter.decryptWithOSCredential(EncryptedPassword));
                clientCertificate = new X509Certificate2(pfxData, pwd);

                //Generate new CryptKey if we don't have one
                if (string.IsNullOrEmpty(CryptKey))
                {
                    // The new key is encrypted with the certificate, so it has the same form as a
                    // stored key, and the decrypt after this block handles both cases.
                    CryptKey = Crypter.encrypt(KeyGenerator.getKey(), clientCertificate);
                    using(var uow = new ClientRoamingAccountUnitOfWork())
                    {
                        // If the roaming row is missing, the new key is used only for this
                        // instance and is not saved, so the next construction generates another
                        // one.
                        var acc = uow.Accounts.Get(id.ToString());
                        if(acc != null)
                        {
                            acc.CryptKey = CryptKey;
                            uow.Complete();
                        }
                    }
                }
                // From here CryptKey holds the plain key in memory only, and ToProvider passes
                // this decrypted value on.
                CryptKey = Crypter.decrypt(CryptKey, clientCertificate);

            }
            catch (Exception ex)
            {
                // Any failure, including a password that cannot open the PFX, leaves the account
                // with no data key instead of failing construction.
                CryptKey = "";
                log.Error($"Failed to get crypt key for account {ex}");
            }
        }

        /// <summary>
        /// Copies the row's fields in order. A missing row, or a SAML or auth name that Enum.Parse
        /// does not recognise, throws inside the try; the error is logged and the fields not yet
        /// set keep their defaults.
        /// </summary>
        private void LoadFromDB()
        {
            try
            {
                using(var uow = new ClientRoamingUnitOfWork())
                {
                    var info = uow.Accounts.Get(ID.ToString());
                    IsTrial = info.Trial;
                    IsConfirmed = info.Confirmed;
                    TrialExpDate = info.TrialExpiryDate;
                    ConfirmationTrialExpDate = info.ConfirmationExpiryDStamp;
                    SamlType = (SamlType)Enum.Parse(typeof(SamlType), info.SamlType);
                    AuthMethod = (AuthMethod)Enum.Parse(typeof(AuthMethod), info.AuthMethod);
                    PasswordExpiryDstamp = info.PasswordExpiryDstamp;
                }
            }
            catch (Exception ex)
            {
                log.Error($"Faild to create or update acciunt {Email} - {ServerUserName}", ex);
            }
        }

        /// <summary>
        /// Changes only the stored row; IsConfirmed on this object stays as it was. Returns true
        /// also when no row is found, and false only when reading or saving throws.
        /// </summary>
        public bool Confirm()
        {
            using (var uow = new ClientRoamingAccountUnitOfWork())
            {
                try
                {
                    var info = uow.Accounts.Get(ID.ToString());
                    if(info != null)
                    {
                        info.Confirmed = true;
                        uow.Complete();
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Writes the flag and expiry to the stored row only; IsTrial and TrialExpDate in memory
        /// are unchanged. A missing row still returns true.
        /// </summary>
        public bool StartTrial(DateTime expiryDate)
        {
            using (var uow = new ClientRoamingAccountUnitOfWork())
            {
                try
                {
                    var info = uow.Accounts.Get(ID.ToString());
                    if (info != null)
                    {
                        info.Trial= true;
                        info.TrialExpiryDate = expiryDate;
                        uow.Complete();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    log.Error($"Update start trial failed for account {ID} - {Email}", ex);
                    return false;
                }
            }

        }

        /// <summary>
        /// Clears only the stored trial flag. The stored TrialExpiryDate is kept, and IsTrial in
        /// memory is not changed.
        /// </summary>
        public bool EndTrial()
        {
            using (var uow = new ClientRoamingAccountUnitOfWork())
            {
                try
                {
                    var info = uow.Accounts.Get(ID.ToString());
                    if (info != null)
                    {
                        info.Trial = false;
                        uow.Complete();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    log.Error($"Update end trial failed {ID} - {Email}", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Two separate saves: the local password is cleared first (and remember me with it, so no
        /// start logs on with the empty password), then the roaming certificate is replaced. If the
        /// second save fails, the password stays cleared and false is returned.
        /// </summary>
        public bool ClearPassword(string certificate)
        {

            using (var uow = new ClientLocalAccountUnitOfWork())
            {
                try
                {
                    // A missing local row skips the clear, but the method still goes on to replace
                    // the roaming certificate.
                    var info = uow.Accounts.Get(ID.ToString());
                    if (info != null)
                    {
                        info.PwdEnc = "";
                        info.RememberMe = false;
                        uow.Complete();
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"Update encrypted password failed {ID} - {Email} in clear password", ex);
                    return false;
                }
            }
            using (var uow = new ClientRoamingAccountUnitOfWork())
            {
                try
                {
                    var info = uow.Accounts.Get(ID.ToString());
                    if (info != null)
                    {
                        // Stored in the form the constructor reads: OS-encrypted base64 PFX.
                        info.ClientCertificate = string.IsNullOrEmpty(certificate) ? certificate : Crypter.encryptWithOSCredential(certificate);
                        uow.Complete();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    log.Error($"Update client certificate failed {ID} - {Email} in clear password", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Clearing Token makes IsLoggedOn false and moves the account to the logged-off list. The
        /// result here is true in every case.
        /// </summary>
        public virtual bool ResetToken()
        {
            Token = null;
            return true;
        }

        /// <summary>
        /// Passing null or "" marks the account as logged off.
        /// </summary>
        public void SetToken(string pToken)
        {
            Token = pToken;
        }

        public AccountProvider ToProvider()
        {
            // Passes CryptKey as held in memory, which after the full constructor is the decrypted
            // key, not the stored form.
            return new AccountProvider(ID, Email, EncryptedPassword, ServerUserName, CryptKey, EncryptedClientCertificate);
        }

        public static IClientAccount Create(Guid id, IClientAccountCreateDescriptor desc)
        {
            throw new NotImplementedException("Account creat not yet tested in service");
        }

        /// <summary>
        /// Each chained assignment writes the server value to the row and to this object in one
        /// statement, so the two match. Name, TwoFactorSecret and the SAML certificate go to the
        /// row only. A missing row changes nothing but still returns true; false is returned only
        /// when something throws.
        /// </summary>
        public bool UpdateAccount(AccountInfo accountInfo)
        {
            try
            {
                using (var uow = new ClientRoamingUnitOfWork())
                {
                    var account = uow.Accounts.Get(ID.ToString());
                    if (account!=null)
                    {
                        account.Trial = IsTrial = accountInfo.IsTrial;
                        account.TrialExpiryDate = TrialExpDate = accountInfo.TrialExpiryDstamp;
                        account.Confirmed = IsConfirmed = accountInfo.Confirmed;
                        account.ConfirmationExpiryDStamp = ConfirmationTrialExpDate = accountInfo.ConfirmationExpiryDstamp;
                        // For example, FirstName "A" and LastName "B" give "A B"; an empty
                        // LastName gives "A " with a trailing space.
                        account.Name = $"{accountInfo.FirstName} {accountInfo.LastName}";
                        account.Email = Email = accountInfo.Email;
                        account.TwoFactorSecret = accountInfo.TwoFactorSecret;
                        account.PasswordExpiryDstamp = PasswordExpiryDstamp = accountInfo.PasswordExpiryDstamp;

                        //Update cert if attached
                        if (!string.IsNullOrEmpty(accountInfo.SSLTunnelCert) &&
                        !string.IsNullOrEmpty(accountInfo.SSLTunnelCertHash))
                        {
                            string prevCertHash = "";
                            try
                            {
                                // The stored certificate is the OS-encrypted base64 PFX; its
                                // hash is what the server's hash is compared with. If it cannot
                                // be decrypted, prevCertHash stays "" and the certificate is
                                // taken.
                                prevCertHash = Crypter.ShortMD5(Crypter.decryptWithOSCredential(EncryptedClientCertificate));
                            }
                            catch(Exception)
                            {
                                //could not decrypt with current password
                            }
                            
                            // Non-SAML accounts store the certificate in the form the constructor
                            // reads (OS-encrypted base64 PFX), and only when its hash differs.
                            // SAML accounts always store the full certificate.
                            if (AuthMethod != global::Accounts.AuthMethod.SAML)
                            {
                                    // Example: if the server hash equals the hash of the stored
                                    // certificate, nothing is written. Any other value replaces
                                    // both copies, including the case where prevCertHash is ""
                                    // because decryption failed.
                                    if (accountInfo.SSLTunnelCertHash != prevCertHash)
                                    {
                                        log.Info("Certificate from GetAccountInfo Api Call Response was different ==> updating certificate.");
                                        account.ClientCertificate = EncryptedClientCertificate = Crypter.encryptWithOSCredential(accountInfo.SSLTunnelCert);
                                    }
                            }
                            else
                            {
                                log.Info("Saml Certificate from GetAccountInfo Api Call Response was different ==> updating certificate.");
                                //for saml use the cert
                                account.ClientCertificate = accountInfo.SSLTunnelCert;
                            }
                        }

                        // One Complete commits the field updates and any certificate change
                        // together.
                        uow.Complete();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Failed to get account info for account :" + Email, ex);
                return false;
            }
        }
    }
}
