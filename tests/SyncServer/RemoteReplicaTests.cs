using System;
using System.IO;
using System.Linq;
using System.Threading;
using Connection.Facotry;
using Connection.Providers;
using IO;
using MelneVel.DornevioFile;
using Messaging;
using Messaging.Client;
using Messaging.Enum;
using SoldeLor.Client.Replica;
using SoldeLor.Stubs.SyncServer;
using SoldeLor.Tests.Sync;
using Xunit;
using Requests = SoldeLor.Messaging.Messages.Request;

namespace SoldeLor.Tests.RemoteReplica
{
    using Path = System.IO.Path;

    /// <summary>
    /// The client's remote replica (SoldeLor.Client.Replica) against the sync-server stand-in on 127.0.0.1.
    /// </summary>
    [Collection("WebSocketServer")]
    public sealed class RemoteReplicaTests : IDisposable
    {
        /// <summary>
        /// The Guid makes the directory unique per instance, so concurrent or leftover runs never
        /// share a token store or workspace.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "soldelor-syncserver-" + Guid.NewGuid().ToString("N"));
        private readonly SyncServerHost host;
        private readonly int port;

        public RemoteReplicaTests()
        {
            host = SyncServerStandIn.Start(dir, out port);
        }

        [Fact]
        public void TheRemoteReplicaListsReadsChangesByDeltaAndDeletesWhatTheServerKeeps()
        {
            using (var local = new LocalReplicaFixture("ws1"))
            {
                ISyncClient client = new ConnectionFactory(new SyncServerStandIn.LocationA(), null).Connect("127.0.0.1", port, false, 30, 10).Result;
                var remote = new ClientRemoteReplica(client, local.Replica, "ws1");
                // only a token the controller issued to the account opens the connection
                Assert.Equal(ResponseCode.NoAccess, client.Send(new Requests.Auth("ann", "forged")).Result.Status);
                // Before a successful Auth, the replica's request surfaces as a SyncException
                // carrying the server's NoAccess code.
                Assert.Equal(ResponseCode.NoAccess, Assert.Throws<SyncException>(() => remote.FullSyncRequired()).Code);
                Assert.Equal(ResponseCode.OK, client.Send(new Requests.Auth("ann", "tok-1")).Result.Status);
                // After authentication, the first call reports that a full sync is needed and the
                // next does not.
                Assert.True(remote.FullSyncRequired().Item1);
                Assert.False(remote.FullSyncRequired().Item1);

                // another client's new file reaches the server's folder
                byte[] first = Enumerable.Range(0, 200000).Select(i => (byte)(i % 251)).ToArray();
                string stored = Path.Combine(dir, "server", "ws1", "a.bin");
                File.WriteAllBytes(stored, first);
                // The server sees the new file asynchronously, so this polls every 200 ms for up
                // to 10 seconds before asserting.
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (!remote.GetNewEvents().Any(e => e.Path == "a.bin" && e.EventType == "New") && DateTime.UtcNow < deadline)
                    Thread.Sleep(200);
                Assert.Contains(remote.GetNewEvents(), e => e.Path == "a.bin" && e.EventType == "New" && e.SyncType == "Remote");
                // Confirming the fetched events clears them, which is why the next fetch is empty.
                remote.SetGetEventsConfirmation();
                Assert.Empty(remote.GetNewEvents());

                var path = local.Replica.PathFactory.CreateFromRelativePath("a.bin");
                var listed = remote.GetChildNodes(new System.Collections.Generic.List<IO.Path.IPath> { local.Replica.PathFactory.CreateFromRelativePath("") });
                Assert.Equal(first.Length, ((IFileNode)listed.Single(n => n.Path.Relative == "a.bin")).Size);
                Assert.Equal(first, remote.GetFileData("a.bin", 0, first.Length));

                // Inserting 3 bytes at offset 100000 gives 200003 bytes, so the delta is built
                // from the server's signature of the 200000-byte version.
                byte[] second = first.Take(100000).Concat(new byte[] { 1, 2, 3 }).Concat(first.Skip(100000)).ToArray();
                NmdFileDelta delta = NmdFileDelta.Create(remote.GetFileSignature(path), new MemoryStream(second));
                remote.UpdateFileRsync(new FileNode(new RemoteRootNode(), path) { Size = second.Length }, local.Replica, delta);
                Assert.Equal(second, File.ReadAllBytes(stored));
                Assert.True(remote.TryGetFileNode(path, out IFileNode changed));
                Assert.Equal(second.Length, changed.Size);

                remote.Delete(path, NodeType.File);
                Assert.False(File.Exists(stored));
                Assert.False(remote.TryGetFileNode(path, out _));
                client.Close();
            }
        }

        public void Dispose()
        {
            host.Stop();
            // A failed cleanup is swallowed, so it cannot fail an otherwise passing test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
