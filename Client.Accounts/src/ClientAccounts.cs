/*
 * Keeps the in-memory set of client accounts, keyed by ID, and keeps it in step with server
 * notifications and logons. Load builds a ClientAccount for each local account. The Logon
 * overloads wrap accounts as AccountProvider objects and pass them to the logon controller; as
 * each result is enumerated, ApplyLogon stores it as a ClientAccount with its token. The handlers
 * attached in the constructor find the account by server user name, update it and raise
 * AccountsChanged, and Dispose detaches them. The Logon results are lazy, so nothing happens until
 * the caller enumerates them.
 */
using API.Account;
using API.Client.Polling;
using API.Response.Pipe;
using Client.Accounts.Events;
using Client.Logon;
using Client.Logon.Provider;
using DB.Client;
using DB.Client.Account;
using DB.Client.Entity;
using DB.Client.Repository;
using DB.Client.UoW;
using Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Entity = DB.Client.Entity;

namespace Client.Accounts
{
    public class ClientAccounts : IClientAccounts, ILocalAccountController
    {
        private bool disposed;

        private readonly ILog applicationLog;
        /// <summary>
        /// Keyed by account ID; the concurrent dictionary allows reads and writes from different
        /// threads. Lookups by email or server user name scan all values and return the first
        /// match.
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, IClientAccount> accounts = new ConcurrentDictionary<Guid, IClientAccount>();
        private readonly IAccountApi accountApi;

        private readonly ILogonController logoncontroller;
        private readonly IApiAccountPoller accountEvents;
        /// <summary>
        /// Source of the lists returned by GetLocalAccounts and GetRememberMeLocalAccounts.
        /// </summary>
        private readonly LocalAccountController localAccountController;
        /// <summary>
        /// Raised with the affected account in the first list for updates and in the second list
        /// for removals.
        /// </summary>
        public event EventHandler<AccountsChangedEventArgs> AccountsChanged;

        public ClientAccounts(ILog applicationLog, IAccountApi accountApi, IApiAccountPoller accountEvents, ILogonController logoncontroller)
        {

            this.accountApi = accountApi;
            this.accountEvents = accountEvents;
            this.logoncontroller = logoncontroller;
            this.applicationLog = applicationLog;

            // Each subscription is undone in Dispose(true). While attached, the poller's delegates
            // keep this object reachable.
            accountEvents.PasswordChanged += OnPasswordChanged;
            accountEvents.AccountConfirmed += OnAccountConfirmed;
            accountEvents.TrialStarted += OnTrialStarted;
            accountEvents.TrialEnded += OnTrialEnded;
            accountEvents.AccountInfoUpdated += OnAccountInfoUpdated;
            localAccountController = new LocalAccountController();
        }

        /// <summary>
        /// Every local account builds a ClientAccount, which reads the store and unlocks the
        /// certificate, even when an entry with that ID already exists; the existing entry is kept.
        /// </summary>
        public virtual void Load()
        {
            foreach (var la in GetLocalAccounts())
                AddAccountUsingLocalAccount(la);

        }

        /// <summary>
        /// TryAdd ignores an account whose ID is already present, and no AccountsChanged is raised.
        /// </summary>
        public void Add(IClientAccount pAccount)
        {
            accounts.TryAdd(pAccount.ID, pAccount);
        }

        public void AddRange(IEnumerable<IClientAccount> pAccounts)
        {
            foreach (var acc in pAccounts)
                accounts.TryAdd(acc.ID, acc);
        }

        public void Remove(IClientAccount pAccount)
        {
            if(accounts.TryRemove(pAccount.ID, out IClientAccount account))
            {
                AccountsChanged?.Invoke(this, new AccountsChangedEventArgs(new List<IClientAccount>(), new List<IClientAccount>() { account }));
            }
        }

        public void Remove(string pEmail)
        {
            // IDs are copied to a list before removal starts. Every account whose email matches
            // exactly (case-sensitive) is removed, and no AccountsChanged is raised.
            var deleteList = accounts.Values.Where(a => a.Email == pEmail).Select(ac => ac.ID)?.ToList();

            foreach(var id in deleteList)
            {
                accounts.TryRemove(id, out IClientAccount acc);
            }
        }

        public List<IClientAccount> GetAll()
        {
            return accounts.Values.ToList();
        }

        public virtual List<IClientAccount> GetLoggedOnAccounts()
        {
            // An account counts as logged on when its Token is non-empty; GetLoggedOffAccounts
            // returns exactly the rest.
            return accounts.Values.Where(a => !string.IsNullOrEmpty(a.Token)).ToList();
        }

        public virtual List<IClientAccount> GetLoggedOffAccounts()
        {
            return accounts.Values.Where(a => string.IsNullOrEmpty(a.Token)).ToList();
        }

        public IClientAccount GetAccountByEmail(string pEmail)
        {
            return accounts.Values.FirstOrDefault(a => a.Email == pEmail);
        }

        public IClientAccount GetAccountByServerUserName(string pServerUserName)
        {
            return accounts.Values.FirstOrDefault(a => a.ServerUserName == pServerUserName);
        }

        public IClientAccount GetAccountById(Guid id)
        {
            return accounts.Values.FirstOrDefault(a => a.ID == id);
        }

        /// <summary>
        /// Get the accounts that are known to the local system
        /// This includes both roaming and local accounts
        /// 
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual List<LocalAccount> GetLocalAccounts()
        {
            return localAccountController.GetLocalAccounts();
        }

        /// <summary>
        /// Get the local accounts that has remember me set => has password
        /// </summary>
        /// <returns></returns>
        public virtual List<LocalAccount> GetRememberMeLocalAccounts()
        {
            return localAccountController.GetRememberMeLocalAccounts();
        }

        /// <summary> 
        /// gets all permissions from database on the given workspace for the known accounts
        /// the returning list contains the paths with the highest access rights for these accounts on the workspace 
        /// </summary>
        /// <param name="workspaceName"></param>
        /// <returns></returns>
        public virtual List<string> GetPathPermissionsForWorkspace(string workspaceName)
        {
            var allowedPaths = new List<string>();
            //find the database accounts of the known accounts
            using(var uow = new ClientRoamingUnitOfWork())
            {
                var accounts = new List<Entity.Account>();
                foreach (var acc in this.GetAll())
                {
                    // Known accounts are matched to stored rows by server user name; accounts with
                    // no row are left out of the permission query.
                    var storedAccount = uow.Accounts.GetAccountByServerUserName(acc.ServerUserName);
                    if (storedAccount != null)
                        accounts.Add(storedAccount);
                }

                //find permissions for workspace
                var ws = uow.Workspaces.GetByName(workspaceName);
                // An unknown workspace gives an empty list.
                if (ws == null)
                    return allowedPaths;

                return uow.Permissions.GetHighestPermissionsForWorkspaceAndAccounts(ws, accounts).Select(p => p.Path).ToList();

            }
        }

            /// <summary>
            /// Manual confirming the account
            /// </summary>
            /// <param name="accountID"></param>
            /// <returns></returns>
            public virtual bool Confirm(Guid accountID)
        {
            // AccountsChanged is raised whatever the store update returned; that result is what
            // this method returns. An unknown ID returns false and raises no event.
            if (accounts.TryGetValue(accountID, out IClientAccount account))
            {
                var retVal = account.Confirm();
                AccountsChanged?.Invoke(this, new AccountsChangedEventArgs(new List<IClientAccount>() { account}, new List<IClientAccount>() ));
                return retVal;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The token is cleared before logging on again. Logon returns a lazy sequence, so the
        /// foreach is what runs the logon. Each returned account that still has no token gets its
        /// saved password cleared and the certificate from the message stored.
        /// </summary>
        protected virtual void OnPasswordChanged(object sender, PipeMessageEventArgs<API.Response.Pipe.UpdatePassword> args)
        {
            var acc = accounts.Values.FirstOrDefault(a => a.ServerUserName == args.PipeMessage.AccountName);

            if (acc != null)
            {
                //Remove the token, the password has been changed
                acc.ResetToken();

                //try to reconnect to backend with new password
                var loggedOn = this.Logon(new List<IClientAccount>() { acc });

                //if we are still not logged on we need to clear the passwords
                foreach (var l in loggedOn)
                {
                    if (string.IsNullOrEmpty(l.Token))
                        l.ClearPassword(args.PipeMessage.SSLTunnelCertificate);
                }

                AccountsChanged?.Invoke(this, new AccountsChangedEventArgs(new List<IClientAccount>() { acc }, new List<IClientAccount>()));
            }
        }

        /// <summary>
        /// Only the stored row gets the message's expiry; StartTrial leaves IsTrial and
        /// TrialExpDate in memory unchanged.
        /// </summary>
        protected virtual void OnTrialStarted(object sender, PipeMessageEventArgs<API.Response.Pipe.StartAccountTrial> args)
        {
            var acc = accounts.Values.FirstOrDefault(a => a.ServerUserName == args.PipeMessage.AccountName);

            if (acc != null)
            {
                acc.StartTrial(args.PipeMessage.TrialExpiryDstamp);
                AccountsChanged?.Invoke(this, new AccountsChangedEventArgs(new List<IClientAccount>() { acc }, new List<IClientAccount>()));
            }
        }

        protected virtual void OnTrialEnded(object sender, PipeMessageEventArgs<API.Response.Pipe.EndAccountTrial> args)
        {
            var acc = accounts.Values.FirstOrDefault(a => a.ServerUserName == args.PipeMessage.AccountName);

            if (acc != null)
            {
                acc.EndTrial();
                AccountsChanged?.Invoke(this, new AccountsChangedEventArgs(new List<IClientAccount>() { acc }, new List<IClientAccount>()));
            }
        }

        protected virtual void OnAccountConfirmed(object sender, PipeMessageEventArgs<API.Response.Pipe.AccountConfirmed> args)
        {
            var acc = accounts.Values.FirstOrDefault(a => a.ServerUserName == args.PipeMessage.AccountName);

            if (acc != null)
            {
                acc.Confirm();
                AccountsChanged?.Invoke(this, new AccountsChangedEventArgs(new List<IClientAccount>() { acc }, new List<IClientAccount>()));
            }
        }

        /// <summary>
        /// Fetches fresh info with the account's current token. An exception is logged and raises
        /// no event. If UpdateAccount returns false, the event is still raised.
        /// </summary>
        protected virtual void OnAccountInfoUpdated(object sender, PipeMessageEventArgs<API.Response.Pipe.UpdateAccountInfo> args)
        {
            var acc = accounts.Values.FirstOrDefault(a => a.ServerUserName == args.PipeMessage.AccountName);

            if (acc != null)
            {
                //sets password expiry-date
                try
                {
                    var accountInfo = accountApi.GetAccountInfo(acc.Token, true, null);
                    acc.UpdateAccount(accountInfo);
                    AccountsChanged?.Invoke(this, new AccountsChangedEventArgs(new List<IClientAccount>() { acc}, new List<IClientAccount>()));

                }
                catch (Exception ex)
                {
                    applicationLog.Error("Failed to get account info for account :" + acc.Email, ex);
                }
            }
        }

        /// <summary>
        /// Try to Log on using the added accounts.
        /// Will return a list of the successfully logged on accounts
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<IClientAccount> Logon()
        {
            // Passes the field, so every known account is tried.
            foreach (var l in Logon(accounts.Values))
                yield return l;
        }

        public virtual IEnumerable<IClientAccount> Logon(IEnumerable<LocalAccount> accounts)
        {
            // Local values are passed as stored, so CryptKey arrives in its encrypted form. The
            // controller is called only when enumeration starts.
            var accountProviders = accounts.Select(a => new AccountProvider(a.ID,
                                                                a.Email,
                                                                a.Password,
                                                                a.ServerUserName,
                                                                a.CryptKey,
                                                                a.EncryptedClientCertificate));
            var loggedOnAccounts = logoncontroller.LogonAccounts(accountProviders);

            foreach (var ac in loggedOnAccounts)
                yield return ApplyLogon(ac);
        }

        /// <summary>
        /// The parameter hides the accounts field. It is built lazily, like the other overloads.
        /// The data key is passed in its stored (encrypted) form, as the ClientAccount
        /// constructor expects; the one in memory is decrypted, or "" when none was derived.
        /// </summary>
        public virtual IEnumerable<IClientAccount> Logon(IEnumerable<IClientAccount> accounts)
        {
            // Built when enumeration starts. ToDictionary throws if two local accounts share an
            // ID. An account with no local entry gets "", so its ClientAccount constructor
            // generates a new key.
            var storedKeys = GetLocalAccounts().ToDictionary(l => l.ID, l => l.CryptKey);
            var accountProviders = accounts.Select(a => new AccountProvider(a.ID,
                                                                a.Email,
                                                                a.EncryptedPassword,
                                                                a.ServerUserName,
                                                                storedKeys.TryGetValue(a.ID, out string key) ? key : "",
                                                                a.EncryptedClientCertificate));
            var loggedOnAccounts = logoncontroller.LogonAccounts(accountProviders);

            foreach (var ac in loggedOnAccounts)
                yield return ApplyLogon(ac);
        }

        /// <summary>
        /// A new ClientAccount is built each time, which reads the store and unlocks the
        /// certificate. If the ID is already present, only the existing entry's token is updated;
        /// the new instance is returned but not stored, so the caller may hold a different object
        /// from the one in the dictionary.
        /// </summary>
        protected virtual IClientAccount ApplyLogon(AccountProvider acc)
        {
            var containingAccount = new ClientAccount(acc.ID, acc.Email, acc.Password, acc.ServerUserName, acc.CryptKey, acc.EncryptedClientCertificate);
            containingAccount.SetToken(acc.Token);

            accounts.AddOrUpdate(acc.ID, containingAccount, (k, v) =>
            {
                v.SetToken(acc.Token);
                return v;
            });
            return containingAccount;
        }

        /// <summary>
        /// An existing entry wins: the update delegate returns the stored value, so the newly built
        /// account is returned but not kept.
        /// </summary>
        protected virtual IClientAccount AddAccountUsingLocalAccount(LocalAccount acc)
        {
            var containingAccount = new ClientAccount(acc.ID, acc.Email, acc.Password, acc.ServerUserName, acc.CryptKey, acc.EncryptedClientCertificate);
            accounts.AddOrUpdate(acc.ID, containingAccount, (k, v) =>
            {
                return v;
            });
            return containingAccount;
        }

        /// <summary>
        /// Passes false, so only the disposed flag is set; detaching the handlers is left to
        /// Dispose().
        /// </summary>
        ~ClientAccounts()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every call after the first do nothing.
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                accountEvents.PasswordChanged -= OnPasswordChanged;
                accountEvents.AccountConfirmed -= OnAccountConfirmed;
                accountEvents.TrialStarted -= OnTrialStarted;
                accountEvents.TrialEnded -= OnTrialEnded;
                accountEvents.AccountInfoUpdated -= OnAccountInfoUpdated;
            }

            disposed = true;
        }

        /// <summary>
        /// Works like OnAccountInfoUpdated but raises no AccountsChanged. An unknown ID does
        /// nothing, and on failure the exception itself is not logged.
        /// </summary>
        public void UpdateAccount(Guid accountID)
        {
            var acc = GetAccountById(accountID);
            if (acc != null)
            {
                try
                {
                    var accountInfo = accountApi.GetAccountInfo(acc.Token, true, null);
                    acc.UpdateAccount(accountInfo);
                }
                catch (Exception)
                {
                    applicationLog.Error($"Failed to update account nmsa{acc.ServerUserName} mail {acc.Email}" );
                }
            }
        }

        public void UpdateAccount(IClientAccount account)
        {
            // Looks the account up again by ID, so an account that is not in the dictionary is
            // ignored.
            this.UpdateAccount(account.ID);
        }
    }
}
