/*
 * Runs the message layer over a real loopback WebSocket. A server built from the connection
 * factory records each request in a locked list and answers only SyncAllowed and subscribe
 * requests, so other requests time out. Clients come from a connection factory fed with fixed
 * client info, which the server then sees. The tests cover matching replies to callers by task ID,
 * timeouts, failure of pending sends on close, delivery of a pushed event to its action, and the
 * disconnect notice when a server stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Connection.Facotry;
using Connection.Providers;
using Connection.WebSocketSharp;
using Messaging;
using Messaging.Client;
using Messaging.Enum;
using Messaging.Request;
using Messaging.Server;
using SoldeLor.Messaging.Enum;
using SoldeLor.Messaging.Messages.Action.Event;
using Xunit;
using Requests = SoldeLor.Messaging.Messages.Request;
using Responses = SoldeLor.Messaging.Messages.Response;

namespace SoldeLor.Tests.Protocol
{
    /// <summary>
    /// A real WebSocket on 127.0.0.1 between Connection.WebSocketSharp's outbound client and its server, with the
    /// message layer on both ends. Connection.WebSocketSharp's server hears of every session in the process (a static
    /// event), so tests with a WebSocket server share one collection and never run side by side.
    /// </summary>
    [Collection("WebSocketServer")]
    public class ProtocolTests : IDisposable
    {
        /// <summary>
        /// Client info the factory sends on connect. Its location ID is what the server echoes back
        /// in SyncAllowed replies.
        /// </summary>
        private class Info : ClientInfoProvider
        {
            public override ClientInfo GetClientInfoSettings() => new ClientInfo("loc-1", "1.0", "Client", "test box", MessageSerializerFormat);
        }

        private const string MessageSerializerFormat = global::Messaging.Serialization.MessageSerializer.JsonFormat;

        private readonly global::Messaging.Server.SyncServer server;
        private readonly int port;
        private readonly List<IRequestMessage> received = new List<IRequestMessage>();

        public ProtocolTests()
        {
            // The WebSocket provider must be set before GetServer builds the server below.
            SSLTcpLib.ConnectionFactory.SetConnection<ConnectionProvider>();
            this.port = Ports.Free();

            this.server = new global::Messaging.Server.SyncServer(SSLTcpLib.ConnectionFactory.GetServer());
            this.server.RequestReceived += (client, request) =>
            {
                lock (this.received)
                {
                    this.received.Add(request);
                }

                // SyncAllowed and subscriptions are answered; everything else is left unanswered.
                if (request is Requests.SyncAllowed allowed)
                {
                    // The reply allows sync only for the workspace named "open". Its reason
                    // carries the connecting client's location ID, or null while no client info
                    // has arrived.
                    client.Reply(new Responses.SyncAllowed(allowed.TaskID, ResponseCode.Success, allowed.WorkspaceName == "open", client.ClientInfo?.LocationID));
                }
                else if (request is global::Messaging.Subscribe.SubscribeMessage)
                {
                    client.Reply(new global::Messaging.Response.ResponseMessage(request.TaskID, ResponseCode.OK));
                }
            };
            this.server.Start(IPAddress.Loopback, this.port, 300);
        }

        /// <summary>
        /// Each call opens a new client to this test's server.
        /// </summary>
        private Task<ISyncClient> Connect() => new ConnectionFactory(new Info(), null).Connect("127.0.0.1", this.port, false, 30, 10);

        [Fact]
        public async Task RepliesComeBackToTheirCallersByTaskID()
        {
            ISyncClient client = await this.Connect();

            var first = new Requests.SyncAllowed(Guid.NewGuid(), "open");
            var second = new Requests.SyncAllowed(Guid.NewGuid(), "closed");
            // Both requests are sent before either reply is awaited, so each reply must reach its
            // caller by task ID, not by arrival order.
            Task<Responses.SyncAllowed> firstReply = client.Send<Responses.SyncAllowed>(first);
            Task<Responses.SyncAllowed> secondReply = client.Send<Responses.SyncAllowed>(second);

            Assert.Equal(first.TaskID, (await firstReply).TaskID);
            Assert.True(firstReply.Result.Allowed);
            Assert.Equal(second.TaskID, (await secondReply).TaskID);
            Assert.False(secondReply.Result.Allowed);
            // The client's info travelled first, so the server knew whom it answered.
            Assert.Equal("loc-1", firstReply.Result.Reason);
            client.Close();
        }

        [Fact]
        public async Task AnUnansweredRequestTimesOutAndALostConnectionFailsTheWaitingOnes()
        {
            ISyncClient client = await this.Connect();

            var request = new Requests.GetLocks("ws");
            // The server records the request but never answers it, so a timeout of 1 raises
            // TimeoutException.
            await Assert.ThrowsAsync<TimeoutException>(() => client.Send(request, 1));
            Assert.Contains(this.received, r => r.TaskID == request.TaskID);

            Task<global::Messaging.Response.IResponseMessage> waiting = client.Send(new Requests.GetLocks("ws"), 30);
            // Closing with a send still pending must fail that wait with IOException instead of
            // leaving it hanging.
            client.Close();
            await Assert.ThrowsAsync<IOException>(() => waiting);
        }

        [Fact]
        public async Task APushedWorkspaceUpdatedReachesItsAction()
        {
            // Loads the actions assembly so that MessageHandler can find the action for a pushed
            // WorkspaceUpdated event.
            new MessageProvider().Load(new List<AssemblyName> { new AssemblyName("SoldeLor.Messaging.Actions") });
            ISyncClient client = await this.Connect();
            client.MessageReceived += (c, m) => MessageHandler.Handle(c, m);

            var reached = new TaskCompletionSource<WorkspaceUpdatedEventArgs>();
            EventHandler<WorkspaceUpdatedEventArgs> listener = (s, e) => reached.TrySetResult(e);
            // The event is static, so the listener is removed in finally and does not hear later
            // tests.
            WorkspaceUpdated.OnWorkspaceUpdated += listener;
            try
            {
                var subscribed = await client.Subscribe(new SoldeLor.Messaging.Messages.Events.Subscribe.WorkspaceUpdated("ws", ""));
                Assert.Equal(global::Messaging.Response.StatusResponse.OK, (global::Messaging.Response.StatusResponse)subscribed.Status);
                // Push returns how many sessions received the event, and the count 1 is this
                // test's single client.
                Assert.Equal(1, this.server.Push(new SoldeLor.Messaging.Messages.Events.Event.WorkspaceUpdated("ws", WorkspaceUpdatedType.DataUpdated, "a/b", "loc-2", false)));

                Task done = await Task.WhenAny(reached.Task, Task.Delay(10000));
                Assert.Same(reached.Task, done);
                Assert.Equal("ws", reached.Task.Result.Message.WorkspaceName);
                Assert.Equal(WorkspaceUpdatedType.DataUpdated, reached.Task.Result.Message.UpdatedType);
            }
            finally
            {
                WorkspaceUpdated.OnWorkspaceUpdated -= listener;
                client.Close();
            }
        }

        [Fact]
        public async Task StoppingAServerTellsTheListenersOfItsClients()
        {
            // A second server on its own port, so stopping it leaves the shared server running.
            SSLTcpLib.Server.IServerConnection stopping = SSLTcpLib.ConnectionFactory.GetServer();
            var told = new TaskCompletionSource<string>();
            var connected = new TaskCompletionSource<bool>();
            // Each connecting session gets a disconnected handler that passes the reason on. The
            // connected signal shows the handler is in place before the stop.
            stopping.ClientConnected += c => { c.disconnected += (x, reason) => told.TrySetResult(reason); connected.TrySetResult(true); };
            int stoppingPort = Ports.Free();
            stopping.Start(IPAddress.Loopback, stoppingPort, 300);
            ISyncClient client = await new ConnectionFactory(new Info(), null).Connect("127.0.0.1", stoppingPort, false, 30, 10);
            Assert.Same(connected.Task, await Task.WhenAny(connected.Task, Task.Delay(10000)));

            stopping.Stop();

            Assert.Same(told.Task, await Task.WhenAny(told.Task, Task.Delay(10000)));
            client.Close();
        }

        public void Dispose()
        {
            // Stops the server the constructor started. xUnit builds a new instance, with a new
            // port, for each test.
            this.server.Stop();
        }
    }
}
