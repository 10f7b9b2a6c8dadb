using System;
using System.IO;
using System.Linq;
using SoldeLor.DB;
using Xunit;

namespace SoldeLor.Tests.Sync
{
    public class LocalReplicaTests
    {
        private static string Type(LocalReplicaFixture ws, string path) =>
            ws.Replica.GetNewEvents().Where(e => e.Path == path).Select(e => e.EventType).SingleOrDefault();

        [Fact]
        public void IndexingTurnsFolderChangesIntoLocalEvents()
        {
            using (var ws = new LocalReplicaFixture())
            {
                ws.Write("keep.txt", "v1");
                var gone = ws.Write("gone.txt", "x");
                ws.Replica.IndexFullArchive();
                ws.Replica.GetNewEvents().ForEach(e => ws.Events.Delete(e.Path));

                File.WriteAllText(Path.Combine(ws.Root, "keep.txt"), "version 2");
                File.Delete(gone);
                ws.Write(Path.Combine("docs", "a.txt"), "a");
                ws.Replica.IndexFullArchive();

                Assert.Equal(nameof(EventType.DataUpdated), Type(ws, "keep.txt"));
                Assert.Equal(nameof(EventType.Deleted), Type(ws, "gone.txt"));
                Assert.Equal(nameof(EventType.New), Type(ws, "docs"));
                Assert.Equal(nameof(EventType.New), Type(ws, Path.Combine("docs", "a.txt")));
                Assert.All(ws.Replica.GetNewEvents(), e => Assert.Equal(nameof(SyncPathType.Local), e.SyncType));
                Assert.DoesNotContain(ws.Replica.GetNewEvents(), e => e.Path.StartsWith(".Sync"));
            }
        }
    }
}
