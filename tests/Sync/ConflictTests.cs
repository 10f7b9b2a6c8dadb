using System.Collections.Generic;
using System.Linq;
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
                var events = new EventComparer(null).Compare(entries);
                Assert.All(events, e => Assert.True(e.IsConflict));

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

        [Fact]
        public void FullStateCompareListsEachPathOnce()
        {
            using (var ws = new LocalReplicaFixture())
            {
                FileNode Node(string path, long size) => new FileNode(ws.Replica.Root.Root, ws.Replica.PathFactory.CreateFromRelativePath(path)) { Size = size };
                var entries = new RecursivePathEntries
                {
                    LocalEvents = new List<Event>(),
                    RemoteEvents = new List<Event>(),
                    LocalNodes = new List<IO.INodeInfo> { Node("same.txt", 1), Node("differs.txt", 1), Node("only-local.txt", 1) },
                    RemoteNodes = new List<IO.INodeInfo> { Node("same.txt", 1), Node("differs.txt", 2), Node("only-remote.txt", 1) }
                };

                var infos = new EventComparer(null).Compare(entries);

                Assert.Equal(new[] { "differs.txt", "only-local.txt", "only-remote.txt" }, infos.Select(i => i.EventInfo.Path).OrderBy(p => p));
                Assert.True(infos.Single(i => i.EventInfo.Path == "differs.txt").IsConflict);
                Assert.Equal(SyncPathType.Remote, infos.Single(i => i.EventInfo.Path == "only-remote.txt").EventInfo.SyncType);
            }
        }
    }
}
