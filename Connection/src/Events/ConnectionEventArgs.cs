/*
 * Event arguments that carry the sync client a connect or disconnect event refers to, fixed at
 * construction for Connected and Disconnected handlers.
 */
using System;
using Messaging.Client;

namespace Connection.Events
{
    public class ConnectedEventArgs : EventArgs
    {
        public ISyncClient Connection { get; private set; }

        public ConnectedEventArgs(ISyncClient pConnection)
        {
            Connection = pConnection;
        }
    }

    public class DisconnectedEventArgs : EventArgs
    {
        public ISyncClient Connection { get; private set; }

        public DisconnectedEventArgs(ISyncClient pConnection)
        {
            Connection = pConnection;
        }
    }
}
