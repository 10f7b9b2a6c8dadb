/*
 * The contract for one client account: its identity, token, key and encrypted password and
 * certificate, and its logon, trial and confirmation state. It also lists the operations that
 * change this state, most of which report success as a bool.
 */
using System;
using API.Account;
using Client.Logon.Provider;

namespace Client.Accounts
{
    public interface IClientAccount
    {
        Guid ID { get; }
        string Email { get; }
        string ServerUserName { get; }
        string Token { get; }
        string EncryptedPassword { get; }
        string CryptKey { get; }
        string EncryptedClientCertificate { get; }
        bool IsLoggedOn { get; }
        bool IsTrial { get; }
        DateTime? TrialExpDate { get; }
        bool IsConfirmed { get; }

        bool Confirm();
        bool StartTrial(DateTime expiryDate);
        bool EndTrial();
        bool ClearPassword(string certificate);
        bool ResetToken();
        void SetToken(string pToken);
        bool UpdateAccount(AccountInfo accountInfo);
        AccountProvider ToProvider();
    }
}
