/*
 * The contract for the client's disposable account collection. It covers loading, adding and
 * removing accounts, lookups by email, server user name or ID, lists of logged-on and logged-off
 * accounts, logon, and account updates, and it raises AccountsChanged on changes.
 */
using System;
using System.Collections.Generic;
using Client.Accounts.Events;

namespace Client.Accounts
{
    public interface IClientAccounts : IDisposable
    {
        event EventHandler<AccountsChangedEventArgs> AccountsChanged;

        void Load();
        void Add(IClientAccount pAccount);
        void AddRange(IEnumerable<IClientAccount> pAccounts);
        void Remove(IClientAccount pAccount);
        void Remove(string pEmail);
        List<IClientAccount> GetAll();
        List<IClientAccount> GetLoggedOnAccounts();
        List<IClientAccount> GetLoggedOffAccounts();
        IClientAccount GetAccountByEmail(string pEmail);
        IClientAccount GetAccountByServerUserName(string pServerUserName);
        IClientAccount GetAccountById(Guid id);
        List<string> GetPathPermissionsForWorkspace(string workspaceName);
        bool Confirm(Guid accountID);
        /// <summary>
        /// Logon has three overloads: one takes no arguments, one takes LocalAccounts as read from
        /// storage, and one takes client accounts.
        /// </summary>
        IEnumerable<IClientAccount> Logon();
        IEnumerable<IClientAccount> Logon(IEnumerable<LocalAccount> accounts);
        IEnumerable<IClientAccount> Logon(IEnumerable<IClientAccount> accounts);
        void UpdateAccount(Guid accountID);
        void UpdateAccount(IClientAccount account);
    }

    /// <summary>
    /// Reads LocalAccounts from storage; LocalAccountController builds them from the roaming and
    /// local account stores.
    /// </summary>
    public interface ILocalAccountController
    {
        List<LocalAccount> GetLocalAccounts();
        List<LocalAccount> GetRememberMeLocalAccounts();
    }
}
