using System;

namespace DB.Client.Entity
{
    /// <summary>
    /// Account as every machine of the user knows it (roaming store).
    /// </summary>
    public class Account : DB.Models.Entity
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string ServerUserName { get; set; }
        /// <summary>
        /// The account's data key, encrypted with its client certificate.
        /// </summary>
        public string CryptKey { get; set; }
        public string ClientCertificate { get; set; }
        public string SamlType { get; set; }
        public string AuthMethod { get; set; }
        public string TwoFactorSecret { get; set; }
        public bool Trial { get; set; }
        public bool Confirmed { get; set; }
        public bool AllowRememberPassword { get; set; }
        public DateTime? ConfirmationExpiryDStamp { get; set; }
        public DateTime? PasswordExpiryDstamp { get; set; }
        public DateTime? TrialExpiryDate { get; set; }
        public DateTime CreationDstamp { get; set; } = DateTime.Now;
    }
}
