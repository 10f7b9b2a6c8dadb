/*
 * Exception raised when a client is no longer connected. The three-argument constructor also keeps
 * the host name and the client info in private properties, which the message-only constructor
 * leaves null.
 */
using Messaging.Client;
using System;

namespace SoldeLor.Messaging
{
    public class ClientDisconnectedException : Exception
    {
        private string HostName { get; set; }
        private ClientInfo ClientInfo { get; set; }

        public ClientDisconnectedException(string pMessage) : base(pMessage)
        {
        }

        public ClientDisconnectedException(string pHostName, ClientInfo pClientInfo, string pMessage) : base(pMessage)
        {
            HostName = pHostName;
            ClientInfo = pClientInfo;
        }
    }
}
