/*
 * Checks how the local replica turns folder contents and server path errors into stored local
 * events, using LocalReplicaFixture. The Type helper reads the single stored new event for a path,
 * null when there is none.
 */
using System;
using System.IO;
using System.Linq;
using SoldeLor.DB;
using SoldeLor.Syncing;
using Xunit;

namespace SoldeLor.Tests.Sync
{
    public class LocalReplicaTests
    {
        /// <summary>
        /// SingleOrDefault throws when a path has more than one stored new event, so duplicates
        /// fail the test.
        /// </summary>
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
                // The first index's events are deleted, so the second index reports only the
                // changes made in between.
                ws.Replica.GetNewEvents().ForEach(e => ws.Events.Delete(e.Path));

                File.WriteAllText(Path.Combine(ws.Root, "keep.txt"), "version 2");
                File.Delete(gone);
                ws.Write(Path.Combine("docs", "a.txt"), "a");
                ws.Replica.IndexFullArchive();

                Assert.Equal(nameof(EventType.DataUpdated), Type(ws, "keep.txt"));
                Assert.Equal(nameof(EventType.Deleted), Type(ws, "gone.txt"));
                // A new folder gets its own New event besides the one for the file inside it.
                Assert.Equal(nameof(EventType.New), Type(ws, "docs"));
                Assert.Equal(nameof(EventType.New), Type(ws, Path.Combine("docs", "a.txt")));
                Assert.All(ws.Replica.GetNewEvents(), e => Assert.Equal(nameof(SyncPathType.Local), e.SyncType));
                // Nothing under the replica's .Sync temp directory is reported.
                Assert.DoesNotContain(ws.Replica.GetNewEvents(), e => e.Path.StartsWith(".Sync"));
            }
        }

        /// <summary>
        /// A path the server keeps reporting missing is indexed again here (SyncErrors).
        /// </summary>
        [Fact]
        public void RepeatedPathErrorsReindexThePath()
        {
            using (var ws = new LocalReplicaFixture())
            {
                ws.Write("lost.txt", "x");
                var errors = new SyncErrors(ws.Replica, null);
                // Each of MAX_ERROR_COUNT reports of PathDoesntExist for lost.txt is accepted.
                // After the last one the file, still present locally, has a New event again.
                for (var i = 0; i < SyncErrors.MAX_ERROR_COUNT; i++)
                    Assert.True(errors.AddError(ws.Replica.PathFactory.CreateFromRelativePath("lost.txt"), global::Messaging.Enum.ResponseCode.PathDoesntExist, SyncPathType.Remote));
                Assert.Equal(nameof(EventType.New), Type(ws, "lost.txt"));
            }
        }
    }
}
