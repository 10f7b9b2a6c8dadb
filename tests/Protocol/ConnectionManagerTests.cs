/*
 * Drives the workspace connection manager that the client's Unity container builds against an
 * in-process message server on a free loopback port. StartServer records every request in a
 * shared, locked list and answers each one, and Received filters that list by message type. The
 * first test follows authentication, subscription, a drop on the server side, then the reconnect
 * and resubscription. The second starts the manager with no server listening and expects it to
 * connect once one appears. Dispose stops every server a test started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ClientConnection.IOCContainers;
using Connection;
using Connection.Auth;
using Connection.Manager;
using Connection.Providers;
using Connection.WebSocketSharp;
using Connection.Workspace.Manager;
using Messaging.Client;
using Messaging.Enum;
using Messaging.Request;
using Messaging.Response;
using Messaging.Server;
using Unity;
using Xunit;
using Requests = SoldeLor.Messaging.Messages.Request;
using Subscribe = SoldeLor.Messaging.Messages.Events.Subscribe;

namespace SoldeLor.Tests.Protocol
{
    /// <summary>
    /// The persistent connection as ClientConnection registers it, against a message server on 127.0.0.1.
    /// </summary>
    [Collection("WebSocketServer")]
    public class ConnectionManagerTests : IDisposable
    {
        /// <summary>
        /// Supplies three accounts: one whose token the server accepts, one whose token it refuses,
        /// and one with no token.
        /// </summary>
        private class Accounts : AuthInfoProvider
        {
            public override List<AuthInfo> GetAuthInfo() => new List<AuthInfo>
            {
                new AuthInfo { UserName = "ann", Token = "good" },
                new AuthInfo { UserName = "bob", Token = "stale" },
                new AuthInfo { UserName = "cid", Token = null }
            };
        }

        private readonly List<global::Messaging.Server.SyncServer> servers = new List<global::Messaging.Server.SyncServer>();
        /// <summary>
        /// The server's receive handler may run on another thread, so every read and write locks
        /// the list itself.
        /// </summary>
        private readonly List<IRequestMessage> received = new List<IRequestMessage>();

        public ConnectionManagerTests()
        {
            // Selects the WebSocket provider in the connection factory before StartServer asks the
            // factory for a server.
            SSLTcpLib.ConnectionFactory.SetConnection<ConnectionProvider>();
        }

        private global::Messaging.Server.SyncServer StartServer(int port)
        {
            var server = new global::Messaging.Server.SyncServer(SSLTcpLib.ConnectionFactory.GetServer());
            server.RequestReceived += (client, request) =>
            {
                lock (this.received)
                {
                    this.received.Add(request);
                }

                // Only auth requests can be refused. One whose token differs from the accepted one
                // gets NoAccess, and every other request gets OK.
                ResponseCode status = request is Requests.Auth auth && auth.Token != "good" ? ResponseCode.NoAccess : ResponseCode.OK;
                client.Reply(new ResponseMessage(request.TaskID, status));
            };
            server.Start(IPAddress.Loopback, port, 300);
            this.servers.Add(server);
            return server;
        }

        private static IWorkspaceConnectionManager Manager(int port)
        {
            // The settings are changed after they are resolved and before the manager is resolved,
            // so the manager is expected to pick up the local host, port and timings.
            IUnityContainer container = new WorkspaceConnectionManagerContainer()
                .GetContainer(new UnityContainer(), new ClientInfo("loc-1", "1.0", "Service", "box", "Json"));
            container.RegisterInstance<AuthInfoProvider>(new Accounts());
            PersistentConnectionSettings settings = container.Resolve<PersistentConnectionSettings>();
            settings.HostName = "127.0.0.1";
            settings.Port = port;
            settings.Secure = false;
            // A one-second reconnect interval keeps the drop and server-down cases inside the
            // tests' ten-second waits.
            settings.ReconnectSeconds = 1;
            settings.TimeoutInSeconds = 5;
            return container.Resolve<IWorkspaceConnectionManager>();
        }

        private List<T> Received<T>()
        {
            lock (this.received)
            {
                return this.received.OfType<T>().ToList();
            }
        }

        [Fact]
        public async Task TheWorkspaceConnectionAuthenticatesSubscribesAndComesBackAfterADrop()
        {
            int port = Ports.Free();
            global::Messaging.Server.SyncServer server = this.StartServer(port);
            IWorkspaceConnectionManager manager = Manager(port);
            var connections = new List<ISyncClient>();
            var dropped = new TaskCompletionSource<bool>();
            var reconnected = new TaskCompletionSource<bool>();
            // The second Connected event is the reconnect after the drop, so only that event
            // completes the reconnected signal.
            manager.Connected += (s, e) => { connections.Add(e.Connection); if (connections.Count == 2) reconnected.TrySetResult(true); };
            manager.Disconnected += (s, e) => dropped.TrySetResult(true);

            ISyncClient client = await manager.ConnectWorkspace("ws", new[] { "", "docs" });

            Assert.Same(client, manager.GetExistingConnectionForWorkspace("ws"));
            Assert.Throws<ConnectionNotFoundProviderException>(() => manager.GetExistingConnectionForWorkspace("other"));
            // Accounts without a token are not sent.
            Assert.Equal(new[] { "ann", "bob" }, this.Received<Requests.Auth>().Select(a => a.AccountName));
            // Each path in the call is subscribed once, in the order given, over the first
            // connection.
            Assert.Equal(new[] { "", "docs" }, this.Received<Subscribe.WorkspaceUpdated>().Select(w => w.Path));
            Assert.Equal("loc-1", server.Clients.Single().ClientInfo.LocationID);

            // The sessions are closed from the server side, and the manager must notice this as a
            // drop.
            foreach (ISyncClient session in server.Clients)
            {
                session.Close();
            }

            Assert.True(await Task.WhenAny(dropped.Task, Task.Delay(10000)) == dropped.Task, "drop not noticed");
            Assert.True(await Task.WhenAny(reconnected.Task, Task.Delay(10000)) == reconnected.Task, "no reconnect");
            // After the reconnect both subscriptions are sent again. The loop polls for up to 50 ×
            // 100 ms until the count reaches 2 + 2 = 4.
            for (int i = 0; i < 50 && this.Received<Subscribe.WorkspaceUpdated>().Count < 4; i++)
            {
                await Task.Delay(100);
            }

            Assert.Equal(4, this.Received<Subscribe.WorkspaceUpdated>().Count);
            // The connection now stored for the workspace is the one from the reconnect, not the
            // first.
            Assert.Same(connections[1], manager.GetExistingConnectionForWorkspace("ws"));
            manager.DisconnectAll();
        }

        [Fact]
        public async Task AWorkspaceWhoseServerIsDownConnectsWhenTheServerComes()
        {
            int port = Ports.Free();
            IWorkspaceConnectionManager manager = Manager(port);
            var connected = new TaskCompletionSource<bool>();
            manager.Connected += (s, e) => connected.TrySetResult(true);

            // Nothing listens on the port yet, so the first connect fails and no connection is
            // stored for the workspace.
            await Assert.ThrowsAsync<SoldeLor.Messaging.ClientDisconnectedException>(() => manager.ConnectWorkspace("ws", new[] { "" }));
            Assert.Throws<ConnectionNotFoundProviderException>(() => manager.GetExistingConnectionForWorkspace("ws"));

            // The server starts on the same port, so the manager's retry can connect without
            // another call.
            this.StartServer(port);
            Assert.True(await Task.WhenAny(connected.Task, Task.Delay(10000)) == connected.Task, "no connection once the server is up");
            for (int i = 0; i < 50 && this.Received<Subscribe.WorkspaceUpdated>().Count < 1; i++)
            {
                await Task.Delay(100);
            }

            // Only the one path from the failed call is subscribed, and exactly once.
            Assert.Single(this.Received<Subscribe.WorkspaceUpdated>());
            Assert.NotNull(manager.GetExistingConnectionForWorkspace("ws"));
            manager.DisconnectAll();
        }

        public void Dispose()
        {
            // Stops every server the test started, including the one started midway through the
            // second test.
            this.servers.ForEach(s => s.Stop());
        }
    }
}
