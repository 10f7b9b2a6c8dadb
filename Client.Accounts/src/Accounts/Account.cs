using System;

namespace Accounts
{
    /// <summary>
    /// Identity of an account: its local ID, email and the user name the servers know it by.
    /// </summary>
    public abstract class Account
    {
        public Guid ID { get; protected set; }
        public string Email { get; protected set; }
        public string ServerUserName { get; protected set; }

        protected Account(Guid id, string email, string serverUserName)
        {
            ID = id;
            Email = email;
            ServerUserName = serverUserName;
        }
    }

    public enum SamlType
    {
        None,
        Saml
    }

    public enum AuthMethod
    {
        Password,
        SAML
    }
}
