/*
 * A request that carries an account name and a token, tagged with the kind of authentication used.
 * The type defaults to Digest when it is not given.
 */
using System.Security.Permissions;
using Messaging.Enum;
using Messaging.Request;

namespace SoldeLor.Messaging.Messages.Request
{
    public class Auth : RequestMessage
    {
        public string AccountName { get; set; }
        public string Token { get; set; }
        public AuthType AuthType { get; set; }

        /// <summary>
        /// The parameterless form leaves both strings null and AuthType at its enum default.
        /// </summary>
        public Auth() { }

        public Auth(string pAccountName, string pToken)
        {
            AccountName = pAccountName;
            Token = pToken;
            AuthType = AuthType.Digest;
        }

        public Auth(string pAccountName, string pToken, AuthType pAuthType)
        {
            AccountName = pAccountName;
            Token = pToken;
            AuthType = pAuthType;
        }

        public override string ToString()
        {
            // Only AccountName goes into the text; Token and AuthType are left out.
            return base.ToString() + " - AccountName: [" + AccountName + "]";
        }
    }
}
