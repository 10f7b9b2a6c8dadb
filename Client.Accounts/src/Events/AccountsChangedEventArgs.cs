/*
 * Event data for a change in the account list. It carries the accounts that changed and those that
 * were removed, as two lists stored exactly as the raiser passes them.
 */
using System;
using System.Collections.Generic;

namespace Client.Accounts.Events
{
    public class AccountsChangedEventArgs : EventArgs
    {
        public List<IClientAccount> Changed { get; private set; }
        public List<IClientAccount> Removed { get; private set; }

        public AccountsChangedEventArgs(List<IClientAccount> changed, List<IClientAccount> removed)
        {
            Changed = changed;
            Removed = removed;
        }
    }
}
