using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Messaging.Client;
using Messaging.Request;
using SSLTcpLib.Client;
using SSLTcpLib.Server;

namespace Messaging.Server
{
    public delegate void SyncClientConnectedHandler(SyncServer pServer, ISyncClient pClient);

    /// <summary>
    /// The server side of the message connection: wraps each accepted session in a SyncClient,
    /// raises the requests the clients send (answer them with client.Reply) and pushes events to
    /// the connected clients.
    /// </summary>
    public class SyncServer
    {
        private readonly IServerConnection server;
        private readonly ConcurrentDictionary<Guid, SyncClient> clients = new ConcurrentDictionary<Guid, SyncClient>();

        public event SyncClientConnectedHandler ClientConnected;

        public event SyncClientDisconnectedHandler ClientDisconnected;

        public event MessageReceivedHandler RequestReceived;

        public IEnumerable<ISyncClient> Clients => this.clients.Values.ToList();

        public SyncServer(IServerConnection pServer)
        {
            this.server = pServer ?? throw new ArgumentNullException(nameof(pServer));
        }

        public void Start(IPAddress pIPAddress, int pPort, int pKeepAliveSeconds)
        {
            this.server.ClientConnected += this.OnClientConnected;
            this.server.Start(pIPAddress, pPort, pKeepAliveSeconds);
        }

        public void Stop()
        {
            this.server.ClientConnected -= this.OnClientConnected;
            foreach (SyncClient client in this.clients.Values.ToList())
            {
                client.Close();
            }

            this.server.Stop();
        }

        /// <summary>
        /// Sends the message to every connected client for which the filter holds (all when null);
        /// returns how many it went to.
        /// </summary>
        public int Push(IRequestMessage pMessage, Func<ISyncClient, bool> pFilter = null)
        {
            int count = 0;
            foreach (SyncClient client in this.clients.Values.ToList())
            {
                if (client.IsConnected && (pFilter == null || pFilter(client)))
                {
                    client.Push(pMessage);
                    count++;
                }
            }

            return count;
        }

        private void OnClientConnected(IClientConnection pConnection)
        {
            var client = new SyncClient(pConnection, null);
            this.clients[client.ID] = client;
            client.MessageReceived += (c, m) => this.RequestReceived?.Invoke(c, m);
            client.Disconnected += c =>
            {
                this.clients.TryRemove(c.ID, out _);
                this.ClientDisconnected?.Invoke(c);
            };
            this.ClientConnected?.Invoke(this, client);
        }
    }
}
