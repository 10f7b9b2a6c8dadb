/*
 * Declares the local account repository: create an account for a given Guid, list accounts with
 * remember-me, and list every account.
 */
using System;
using System.Collections.Generic;
using DB.Client.Entity.Local;
using DB.Repository;

namespace DB.Client.Repository.Local
{
    using Account = Entity.Local.Account;

    public interface IAccountRepository : IRepository<Account>
    {
        Account CreateAccount(Guid id);
        List<Account> GetAccountsWithRememberMe();
        List<Account> GetAllAccounts();
    }
}
