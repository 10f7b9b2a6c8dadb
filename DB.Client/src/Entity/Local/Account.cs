using System;

namespace DB.Client.Entity.Local
{
    /// <summary>
    /// What only this machine keeps of an account.
    /// </summary>
    public class Account : DB.Models.Entity
    {
        /// <summary>
        /// The password encrypted with the OS credentials of this user, kept as stored.
        /// </summary>
        public string PwdEnc { get; set; }
        public bool RememberMe { get; set; }
        public DateTime LocalCreationDstamp { get; set; } = DateTime.Now;
    }
}
