using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Client.Problems.Sync;
using Client.Problems.Sync.Solution;
using Connection.Events;
using Connection.Facotry;
using Connection.Providers;
using Connection.Workspace.Manager;
using DB.Client.UoW;
using DB.Client.UoW.Local;
using Logging;
using Logging.Targets;
using Messaging;
using Messaging.Client;
using Messaging.Request;
using SoldeLor.Client;
using SoldeLor.Client.DB;
using SoldeLor.Client.Syncing;
using SoldeLor.Client.Syncing.Syncing;
using SoldeLor.Stubs.Controller;
using SoldeLor.Stubs.SyncServer;
using SoldeLor.Syncing;
using SoldeLor.Syncing.Service;
using SoldeLor.Tests.RemoteReplica;
using Xunit;
using Requests = SoldeLor.Messaging.Messages.Request;

namespace SoldeLor.Tests.Sync
{
    using Path = System.IO.Path;

    /// <summary>
    /// Service sync jobs for a workspace folder against the sync-server stand-in on 127.0.0.1,
    /// over a real persistent connection.
    /// </summary>
    [Collection("WebSocketServer")]
    public sealed class SyncJobTests : IDisposable
    {
        /// <summary>
        /// "ws-" plus eight hex digits, so each test instance uses its own workspace name in the
        /// shared databases and on the server.
        /// </summary>
        private readonly string Ws = "ws-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The one persistent connection, as the service's connection manager hands it out.
        /// </summary>
        private class Connections : IWorkspaceConnectionManager
        {
            private readonly ISyncClient client;
            public Connections(ISyncClient pClient) { client = pClient; }
            /// <summary>
            /// Adding or removing a handler does nothing, so these events are never raised.
            /// </summary>
            public event EventHandler<ConnectedEventArgs> Connected { add { } remove { } }
            public event EventHandler<DisconnectedEventArgs> Disconnected { add { } remove { } }
            /// <summary>
            /// Every workspace name gets the same client, and disconnect calls are ignored, so the
            /// connection stays open from job to job until Dispose closes it.
            /// </summary>
            public Task<ISyncClient> ConnectWorkspace(string pWorkspaceName, IEnumerable<string> pPaths) => Task.FromResult(client);
            public void DisconnectWorkspace(string pWorkspaceName) { }
            public ISyncClient GetExistingConnectionForWorkspace(string pWorkspaceName) => client;
            public void DisconnectAll() { }
        }

        /// <summary>
        /// What the service's SyncProblemSolutionInfoProvider hands a rename: the storage API and
        /// ann's token.
        /// </summary>
        private class StorageApi : global::Problems.Sync.Solution.ISyncProblemSolutionInfoProvider
        {
            public StorageApi(string pWorkspaceName, string pUrl) { WorkspaceName = pWorkspaceName; StorageAPIUrl = pUrl; }
            public string WorkspaceName { get; }
            public string LocationID => "loc-A";
            public string ClientVersion => "1.0";
            public string StorageAPIUrl { get; }
            /// <summary>
            /// Same token the constructor authenticates the client with.
            /// </summary>
            public string AccountToken => "tok-1";
            public global::Ignores.IIgnores Ignores => null;
        }

        /// <summary>
        /// The service's scheduler; each job's runs are noted before the scheduler hears of its end.
        /// </summary>
        private class Scheduler : ServiceSyncScheduler
        {
            private readonly IWorkspaceConnectionManager connections;
            public readonly List<string> Runs = new List<string>();
            public Scheduler(LogGroup pLogs, IWorkspaceConnectionManager pConnections) : base(pLogs, pConnections) { connections = pConnections; }

            protected override ISyncJob CreateSyncJob(IClientSyncInfo syncInfo)
            {
                var job = new ServiceSyncJob(syncInfo, connections);
                job.Started += (o, e) => { lock (Runs) Runs.Add("start"); };
                job.Finished += (o, e) => { lock (Runs) Runs.Add("end"); };
                // The base scheduler's handler is added after the "end" recorder. Handlers run in
                // the order they were added, so "end" is noted before the scheduler can start the
                // waiting job.
                job.Finished += (o, e) => SyncJob_Finished(o, e);
                return job;
            }
        }

        private readonly string dir = Path.Combine(Path.GetTempPath(), "soldelor-syncjob-" + Guid.NewGuid().ToString("N"));
        private readonly SyncServerHost host;
        private readonly ControllerServer controller;
        private readonly ISyncClient client;
        private readonly LocalReplicaFixture local;
        private readonly ClientSyncProblems problems;
        private readonly ClientSyncInfo info;
        /// <summary>
        /// Highest problem count seen since construction, from the problems' change event.
        /// </summary>
        private int mostProblems;
        private readonly List<global::Problems.Sync.SyncError> errors = new List<global::Problems.Sync.SyncError>();

        public SyncJobTests()
        {
            // The server's files live under dir/server, and it reports its port through the out
            // argument.
            host = SyncServerStandIn.Start(dir, out int port);
            // the controller's storage API on the store the sync server takes its moves from
            var storageApi = ControllerStore.Change(Path.Combine(dir, "store.json"), s =>
            {
                // The controller gets a free port; the lambda's return value, its base URL,
                // becomes the storage API URL handed to StorageApi.
                s.Port = Ports.Free();
                s.Accounts.Add(new StoredAccount { Email = "ann@example.com", ServerUserName = "ann" });
                s.Workspaces.Add(new StoredWorkspace { Name = Ws });
                return $"http://127.0.0.1:{s.Port}/";
            });
            controller = new ControllerServer(Path.Combine(dir, "store.json"));
            controller.Start();

            // The sync manager singleton and the message types from the messages' assembly must be
            // set up before the connection is made and messages are handled.
            global::Utils.Singleton<SyncManager>.Instance.Initialize(new ClientSyncList());
            new MessageProvider().Load(typeof(SoldeLor.Messaging.Messages.Action.Request.FileDataRequest).Assembly);
            // Connect blocks on the task; incoming messages are routed to MessageHandler so the
            // server's requests during a job get answers.
            client = new ConnectionFactory(new SyncServerStandIn.LocationA(), null).Connect("127.0.0.1", port, false, 30, 10).Result;
            client.MessageReceived += (c, m) => MessageHandler.Handle(c, m);
            // Authentication must succeed before any job runs; the token matches the one
            // StorageApi reports.
            Assert.Equal(global::Messaging.Enum.ResponseCode.OK, client.Send(new Requests.Auth("ann", "tok-1")).Result.Status);

            // the workspace rows the service keeps in its roaming and local databases (a name of
            // its own, so other users of those databases are not touched)
            using (var roaming = new ClientRoamingUnitOfWork())
            {
                // The local row reuses the roaming workspace's ID, so both databases describe the
                // same workspace.
                var workspace = roaming.Workspaces.CreateWorkspace(Guid.NewGuid(), Ws, "Workspace 1");
                roaming.Complete();
                using (var localDb = new ClientLocalUnitOfWork())
                {
                    localDb.Workspaces.Add(new global::DB.Client.Entity.Local.Workspace { ID = workspace.ID });
                    localDb.Complete();
                }
            }

            local = new LocalReplicaFixture(Ws);
            // the vault indexes its folder when it opens
            local.Replica.Indexer.Index();
            // DBInfoFactory looks for databases in the fixture's Archives folder, where Ws.db was
            // created.
            DBInfoFactory.Init(Path.Combine(local.Dir, "Archives"));
            var logs = LogManager.GetNamedLoggers(LogTargets.SyncLog(Ws), LogTargets.ProblemLog(Ws));
            problems = new ClientSyncProblems(new ClientSyncProblemSolutionFactory(local.Replica, new StorageApi(Ws, storageApi), logs));
            problems.RemainingSyncProblemsChanged += (o, count) =>
            {
                mostProblems = Math.Max(mostProblems, count);
                lock (errors)
                    errors.AddRange(problems.GetAll().Select(p => p.SyncError));
            };
            info = new ClientSyncInfo(Ws, "Workspace 1", local.Replica, new ClientUnitOfWorkFactory(local.Replica.DbInfo), problems, logs);
        }

        /// <summary>
        /// The server's copy of a workspace path, under dir/server/Ws.
        /// </summary>
        private string Server(string relative) => Path.Combine(dir, "server", Ws, relative);

        private void RunJob()
        {
            // Each run uses a new job on the shared info. Finished is subscribed before Start so
            // the event cannot be missed, and the wait fails the test after 120 s.
            var job = new ServiceSyncJob(info, new Connections(client));
            using (var finished = new ManualResetEventSlim())
            {
                job.Finished += (o, e) => finished.Set();
                job.Start();
                Assert.True(finished.Wait(TimeSpan.FromSeconds(120)), "sync job did not finish");
            }
        }

        /// <summary>
        /// Waits 1.1 s, so the next round's writes happen over a second after those the previous
        /// job saw.
        /// </summary>
        private static void Later() => Thread.Sleep(1100);

        [Fact]
        public void SyncJobsBringBothSidesTogether()
        {
            // first (full) sync: local files and folder go up, a server file comes down
            local.Write("changed.txt", "v1");
            local.Write("deleted.txt", "bye");
            Directory.CreateDirectory(Server("")).ToString();
            File.WriteAllText(Server("from-server.txt"), "hello from the server");
            RunJob();
            Assert.Equal("v1", File.ReadAllText(Server("changed.txt")));
            Assert.Equal("hello from the server", File.ReadAllText(Path.Combine(local.Root, "from-server.txt")));

            // local new, changed and deleted file and a new folder reach the server
            Later();
            local.Write("new.txt", "new");
            File.WriteAllText(Path.Combine(local.Root, "changed.txt"), "v2, longer");
            File.Delete(Path.Combine(local.Root, "deleted.txt"));
            Directory.CreateDirectory(Path.Combine(local.Root, "folder"));
            RunJob();
            Assert.Equal("new", File.ReadAllText(Server("new.txt")));
            Assert.Equal("v2, longer", File.ReadAllText(Server("changed.txt")));
            Assert.False(File.Exists(Server("deleted.txt")));
            Assert.True(Directory.Exists(Server("folder")));

            // both sides change one file: the local side wins; both sides add one: the server's
            // (ConflictHandler)
            Later();
            File.WriteAllText(Server("changed.txt"), "server edit");
            File.WriteAllText(Server("both.txt"), "server new");
            // The local edits come 1.5 s after the server's writes to the same names.
            Thread.Sleep(1500);
            File.WriteAllText(Path.Combine(local.Root, "changed.txt"), "local edit");
            local.Write("both.txt", "local new");
            RunJob();
            // changed.txt, edited on both sides, ends with the local text on both; both.txt, added
            // on both sides, ends with the server's text on both.
            Assert.Equal("local edit", File.ReadAllText(Server("changed.txt")));
            Assert.Equal("local edit", File.ReadAllText(Path.Combine(local.Root, "changed.txt")));
            Assert.Equal("server new", File.ReadAllText(Server("both.txt")));
            Assert.Equal("server new", File.ReadAllText(Path.Combine(local.Root, "both.txt")));

            // a path locked by another location fails, becomes a problem, and retry clears it
            var expiry = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
            // A lock on locked.txt held by location loc-B, expiring one hour from now in Unix
            // seconds; the client connects as a different location.
            File.WriteAllText(Path.Combine(dir, "server", "locks.json"), "[{\"WorkspaceName\":\"" + Ws + "\",\"Path\":\"locked.txt\",\"LocationID\":\"loc-B\",\"Expiry\":" + expiry + "}]");
            local.Write("locked.txt", "wait");
            RunJob();
            // The failed upload raised at most one problem, a SyncFileLocked, and the file did not
            // reach the server.
            Assert.Equal(1, mostProblems);
            Assert.Contains(global::Problems.Sync.SyncError.SyncFileLocked, errors);
            Assert.False(File.Exists(Server("locked.txt")));
            // With the lock list emptied, the next job retries the path, clears the problem and
            // uploads the file.
            File.WriteAllText(Path.Combine(dir, "server", "locks.json"), "[]");
            RunJob();
            Assert.Empty(problems.GetAll());
            Assert.Equal("wait", File.ReadAllText(Server("locked.txt")));
        }

        [Fact]
        public void ChangedBigFilesTravelAsDeltas()
        {
            // 100000 'a's, "middle", 100000 'b's: 200006 characters. The edits swap only the
            // middle word, giving 200005 characters, then 200006 again.
            var content = new string('a', 100000) + "middle" + new string('b', 100000);
            local.Write("big.txt", content);
            RunJob();
            Later();
            File.WriteAllText(Path.Combine(local.Root, "big.txt"), content = content.Replace("middle", "local"));
            RunJob();
            Assert.Equal(content, File.ReadAllText(Server("big.txt")));
            Later();
            File.WriteAllText(Server("big.txt"), content = content.Replace("local", "server"));
            // Waits two seconds after the server-side edit before the job that should bring it
            // down.
            Thread.Sleep(2000);
            RunJob();
            Assert.Equal(content, File.ReadAllText(Path.Combine(local.Root, "big.txt")));
        }

        [Fact]
        public void NamesWindowsCantHoldAreRenamedOnTheirOwnSide()
        {
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Server("")).FullName, "report."), "from the server");
            local.Write("notes.", "from here");
            RunJob();
            // The local "notes." is renamed in place to "notes_" during the first job, and the bad
            // name shows up as an Invalid_Characters problem.
            Assert.Equal("from here", File.ReadAllText(Path.Combine(local.Root, "notes_")));
            Assert.Contains(global::Problems.Sync.SyncError.Invalid_Characters, errors);
            // the server carries out the storage API's move within a second
            Thread.Sleep(2500);
            // The second job brings down the server's renamed "report_" and uploads "notes_".
            // Neither side keeps "report.".
            RunJob();
            Assert.Equal("from the server", File.ReadAllText(Path.Combine(local.Root, "report_")));
            Assert.Equal("from here", File.ReadAllText(Server("notes_")));
            Assert.False(File.Exists(Server("report.")) || File.Exists(Path.Combine(local.Root, "report.")));
        }

        [Fact]
        public void AWaitingJobStartsWhenTheRunningOneEnds()
        {
            var scheduler = new Scheduler(info.Logs, new Connections(client));
            local.Write("first.txt", "first");
            // The second ScheduleSync comes while the first job is running; both calls return
            // true.
            Assert.True(scheduler.ScheduleSync(info, "test", null));
            local.Write("during.txt", "changed during the first job");
            Assert.True(scheduler.ScheduleSync(info, "test", null));
            // Polls every 100 ms, up to 1200 times (about 120 s), until two jobs have ended.
            for (var i = 0; i < 1200 && scheduler.Runs.Count(r => r == "end") < 2; i++)
                Thread.Sleep(100);
            // The jobs run one after the other, and the second uploads the file written during the
            // first.
            Assert.Equal(new[] { "start", "end", "start", "end" }, scheduler.Runs);
            Assert.Equal("changed during the first job", File.ReadAllText(Server("during.txt")));
        }

        [Fact]
        public void AnOpenedWorkspaceStartsWithAFullSync()
        {
            // Reads the replica setting holding the last full sync's stamp, or null when it is not
            // set.
            string LastFullSync() => new ClientReplicaSettings(Ws).GetByName("LastFullSyncDstamp")?.Value;
            RunJob();
            var first = LastFullSync();
            Later();
            RunJob();
            // A second job on an opened workspace does not run a full sync, so the stamp is
            // unchanged.
            Assert.Equal(first, LastFullSync());
            // what ServiceWorkspace.Open marks
            using (var roaming = new ClientRoamingUnitOfWork())
            using (var localDb = new ClientLocalUnitOfWork())
            {
                // Marking the workspace's full sync as Required makes the next job a full one,
                // which writes a new stamp.
                localDb.Workspaces.Get(roaming.Workspaces.GetByName(Ws).ID).SetFullSyncStatus(global::DB.Client.FullSyncStatus.Required);
                localDb.Complete();
            }
            RunJob();
            Assert.NotEqual(first, LastFullSync());
        }

        public void Dispose()
        {
            // The connection is closed before the servers behind it are stopped.
            client?.Close();
            controller?.Stop();
            host?.Stop();
            local?.Dispose();
            using (var roaming = new ClientRoamingUnitOfWork())
            using (var localDb = new ClientLocalUnitOfWork())
            {
                var workspace = roaming.Workspaces.GetByName(Ws);
                if (workspace != null)
                {
                    // The local row is removed before the roaming row, and the local change is
                    // committed first.
                    var row = localDb.Workspaces.Get(workspace.ID);
                    if (row != null)
                        localDb.Workspaces.Remove(row);
                    roaming.Workspaces.Remove(workspace);
                    localDb.Complete();
                    roaming.Complete();
                }
            }
            // IOExceptions while deleting the temp directory are swallowed, so cleanup never fails
            // the test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
