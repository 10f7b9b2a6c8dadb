/*
 * Request carrying only an account name; the constructor sets no TaskID, so it keeps whatever
 * value the RequestMessage base gives it.
 */
using Messaging.Request;
using System;

namespace SoldeLor.Messaging.Messages.Request
{
    public class Logout : RequestMessage
    {
        public String AccountName { get; set; }

        public Logout(String pAccountName)
        {
            AccountName = pAccountName;
        }

        public override String ToString()
        {
            return base.ToString() + " - AccountName: [" + AccountName + "]";
        }
    }
}
