/*
 * Drives the sync engine's conflict and problem handling on a LocalReplicaFixture, without a
 * network. EventComparer pairs local and remote events, or local and remote node listings, into
 * event infos. ConflictHandler then settles the conflicts and removes the losing side's stored
 * events. ClientSyncProblems applies a solution chosen for each problem, and SyncEventGatherer
 * reads events and listings through a private Server subclass of ClientRemoteReplica. Each test
 * asserts on the events left in the replica's store or on files in the workspace folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Client.Problems.Sync;
using Client.Problems.Sync.Solution;
using Logging;
using Logging.Targets;
using Messaging;
using Messaging.Enum;
using Problems.Sync;
using SoldeLor.Client.Replica;
using SoldeLor.Client.Syncing;
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;
using SoldeLor.Syncing;
using Xunit;

namespace SoldeLor.Tests.Sync
{
    using Event = SoldeLor.DB.Models.Event;

    public class ConflictTests
    {
        /// <summary>
        /// Builds a file event coming from the client with the given side, and stores it through
        /// the replica's change set. When CreateEvent returns null, an event built from the same
        /// info is returned instead, unstored, so callers always get an event.
        /// </summary>
        private static Event Change(LocalReplicaFixture ws, string path, EventType type, SyncPathType side)
        {
            var info = new ClientEventInfo(path, type, IO.NodeType.File) { SyncType = side, SyncDirection = SyncDirection.FromClient };
            return ws.Replica.ReplicaChanges.CreateEvent(path, info) ?? new Event(info);
        }

        [Fact]
        public void ChangesOnBothSidesBecomeConflictsThatTheHandlerResolves()
        {
            using (var ws = new LocalReplicaFixture())
            {
                var entries = new NewPathEntries
                {
                    LocalEvents = new List<Event> { Change(ws, "a.txt", EventType.DataUpdated, SyncPathType.Local), Change(ws, "b.txt", EventType.Deleted, SyncPathType.Local) },
                    RemoteEvents = new List<Event> { Change(ws, "a.txt", EventType.Deleted, SyncPathType.Remote), Change(ws, "b.txt", EventType.DataUpdated, SyncPathType.Remote) }
                };
                // Events on both sides for the same path are compared: a.txt is updated locally
                // and deleted remotely, b.txt the reverse, so every result is a conflict.
                var events = new EventComparer(null).Compare(entries);
                Assert.All(events, e => Assert.True(e.IsConflict));

                // The true argument is passed as given; the call returns the conflicts left
                // unresolved, here none.
                var unresolved = new ConflictHandler(null, ws.Replica).HandleConflicts(events, true);

                Assert.Empty(unresolved);
                var a = events.Single(e => e.Event.Path == "a.txt").Event;
                var b = events.Single(e => e.Event.Path == "b.txt").Event;
                // a file changed here but deleted there is uploaded; deleted here but changed there comes down
                Assert.Equal((EventType.DataUpdated, SyncPathType.Local, SyncDirection.Upload), (a.GetEventType(), a.GetSyncType(), a.GetSyncDirection()));
                Assert.Equal((EventType.DataUpdated, SyncPathType.Remote, SyncDirection.Download), (b.GetEventType(), b.GetSyncType(), b.GetSyncDirection()));
                // the losing side's stored events are gone
                Assert.DoesNotContain(ws.Replica.GetNewEvents(), e => e.Path == "a.txt" && e.SyncType == nameof(SyncPathType.Remote));
                Assert.DoesNotContain(ws.Replica.GetNewEvents(), e => e.Path == "b.txt" && e.SyncType == nameof(SyncPathType.Local));
            }
        }

        /// <summary>
        /// Job 9: a problem is solved the way chosen for it. A conflict whose server side was
        /// elected keeps that choice when the problems are auto-solved after a job; a file put in
        /// quarantine leaves the workspace folder.
        /// </summary>
        [Fact]
        public void ProblemsAreSolvedTheWayChosenForThem()
        {
            using (var ws = new LocalReplicaFixture())
            {
                // Problems are solved through a solution factory bound to this replica, with no
                // storage API and the problem log named after "ws".
                var problems = new ClientSyncProblems(new ClientSyncProblemSolutionFactory(ws.Replica, null, LogManager.GetNamedLoggers(LogTargets.ProblemLog("ws"))));
                Change(ws, "a.txt", EventType.DataUpdated, SyncPathType.Local);
                Change(ws, "a.txt", EventType.DataUpdated, SyncPathType.Remote);
                // Stored events exist on both sides for a.txt before the conflict problem is
                // added, so solving it has a losing side's event to drop.
                problems.AddConflictSyncProblem(ws.Replica.PathFactory.CreateFromRelativePath("a.txt"), IO.NodeType.File, EventType.DataUpdated, EventType.DataUpdated, 1, 2, DateTime.Now, DateTime.Now);
                var elected = new SyncProblemSolutionInfo(SyncProblemSolutionType.Conflict);
                elected.SetElectedOrigin(PathOrigin.Server);
                problems.GetAll().Single().SetSolutionInfo(elected);

                // With the server side elected, only a Remote, Download event is left for a.txt.
                problems.SolveAll(true);

                Assert.Equal(new[] { (nameof(SyncPathType.Remote), nameof(SyncDirection.Download)) },
                    ws.Replica.GetNewEvents().Where(e => e.Path == "a.txt").Select(e => (e.SyncType, e.SyncDirection)));

                ws.Write("bad.txt", "kept apart");
                problems.AddSyncProblem(ws.Replica.PathFactory.CreateFromRelativePath("bad.txt"), IO.NodeType.File, SyncError.InternalServerError, PathOrigin.Client);
                // Single succeeds only because SolveAll removed the solved conflict, leaving the
                // new quarantine problem as the one problem.
                var quarantine = problems.GetAll().Single();
                quarantine.SetSolutionInfo(new SyncProblemSolutionInfo(SyncProblemSolutionType.Quarantine));

                // Solve returns true, bad.txt leaves the workspace root and reappears with the
                // same text under "Quarantined Items".
                Assert.True(quarantine.Solve(false));
                Assert.False(File.Exists(Path.Combine(ws.Root, "bad.txt")));
                Assert.Equal("kept apart", File.ReadAllText(Path.Combine(ws.Root, "Quarantined Items", "bad.txt")));
            }
        }

        /// <summary>
        /// A server whose event comes without a direction and whose listing fails for a path below
        /// the listed folder.
        /// </summary>
        private class Server : ClientRemoteReplica, IClientRemoteReplica
        {
            /// <summary>
            /// The base is given a null first argument, the fixture's replica and the workspace
            /// name "ws".
            /// </summary>
            public Server(LocalReplicaFixture ws) : base(null, ws.Replica, "ws") { }

            /// <summary>
            /// Reports one new remote file r.txt with SyncType set and no SyncDirection.
            /// </summary>
            List<Event> IClientRemoteReplica.GetNewEvents() =>
                new List<Event> { new Event(new ClientEventInfo("r.txt", EventType.New, IO.NodeType.File) { SyncType = SyncPathType.Remote }) };

            /// <summary>
            /// Every listing throws a SyncException that carries a per-path InternalServerError for
            /// docs/a.txt, which lies below the listed folder.
            /// </summary>
            List<IO.INodeInfo> IClientRemoteReplica.GetChildNodes(List<IO.Path.IPath> pPaths) =>
                throw new SyncException("GetNodes failed", ResponseCode.InternalServerError, new Dictionary<string, ResponseCode> { { "docs/a.txt", ResponseCode.InternalServerError } });
        }

        [Fact]
        public void GatheredServerEventsComeDownAndAFailedListingIsNotRetriedForever()
        {
            using (var ws = new LocalReplicaFixture())
            using (var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
            {
                // The 20-second token becomes the replica's sync cancellation token and bounds how
                // long the gatherer can keep retrying.
                ws.Replica.SyncCancellationToken = stop.Token;
                var gatherer = new SyncEventGatherer(ws.Replica, new Server(ws));
                var root = ws.Replica.GetIPathFromRelativePath("");

                // The gatherer sets Download on the remote event that arrived without a direction.
                Assert.Equal(SyncDirection.Download, Assert.Single(gatherer.GetNewEventsFromPath(root).RemoteEvents).GetSyncDirection());
                // The recursive gather ends with an AggregateException wrapping the server's
                // SyncException rather than looping on the failed listing.
                var failed = Assert.Throws<AggregateException>(() => gatherer.GetRecursiveEventsFromPath(root));
                Assert.IsType<SyncException>(failed.InnerException);
            }
        }

        [Fact]
        public void FullStateCompareListsEachPathOnce()
        {
            using (var ws = new LocalReplicaFixture())
            {
                // Both sides' nodes are built on the same local root; only path and size differ
                // between them.
                FileNode Node(string path, long size) => new FileNode(ws.Replica.Root.Root, ws.Replica.PathFactory.CreateFromRelativePath(path)) { Size = size };
                var entries = new RecursivePathEntries
                {
                    LocalEvents = new List<Event>(),
                    RemoteEvents = new List<Event>(),
                    LocalNodes = new List<IO.INodeInfo> { Node("same.txt", 1), Node("differs.txt", 1), Node("only-local.txt", 1) },
                    RemoteNodes = new List<IO.INodeInfo> { Node("same.txt", 1), Node("differs.txt", 2), Node("only-remote.txt", 1) }
                };

                // Sizes 1 and 1 for same.txt give no entry, and 1 against 2 for differs.txt gives
                // a conflict. Each one-sided path gives a single entry, with the remote-only one
                // typed Remote.
                var infos = new EventComparer(null).Compare(entries);

                // The infos are sorted before comparing, so the comparer's output order is not
                // part of the check.
                Assert.Equal(new[] { "differs.txt", "only-local.txt", "only-remote.txt" }, infos.Select(i => i.EventInfo.Path).OrderBy(p => p));
                Assert.True(infos.Single(i => i.EventInfo.Path == "differs.txt").IsConflict);
                Assert.Equal(SyncPathType.Remote, infos.Single(i => i.EventInfo.Path == "only-remote.txt").EventInfo.SyncType);
            }
        }
    }
}
