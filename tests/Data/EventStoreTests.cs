/*
 * Tests the client event store against a real SQLite file in a fresh temp folder for each test
 * instance. Each test opens store classes over the same database info, writes events, and then
 * reads them back twice: through the store it used and through a second store opened on the same
 * file. Results therefore have to survive reopening. OpenEvents loads a ClientReplicaEvents and
 * tracks it for disposal. OpenChanges wires a ClientReplicaChanges with that store, the ignored
 * and unhandled tables, a PathFilter and the workspace name "ws". The last tests go through the
 * unit of work directly to reach the watcher queue and the node table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DB.Data.Connection;
using SoldeLor.Client.Event;
using SoldeLor.Client.Events;
using SoldeLor.ClientEvent;
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;
using SoldeLor.Events;

using Xunit;

namespace SoldeLor.Tests.Data
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// The client event store (events, ignored events, unhandled events) on a real SQLite file.
    /// </summary>
    public class EventStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so the GUID suffix gives every test its own folder
        /// and database file, which Dispose removes.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "soldelor-data-" + Guid.NewGuid().ToString("N"));
        private readonly SqliteInfo dbInfo;
        /// <summary>
        /// Each store opened through OpenEvents is collected here so Dispose can release all of
        /// them before it deletes the folder.
        /// </summary>
        private readonly List<IDisposable> opened = new List<IDisposable>();

        public EventStoreTests()
        {
            // The database path sits in an Archives subfolder of the per-instance folder, and
            // every store in a test shares this one info object.
            dbInfo = new SqliteInfo(Path.Combine(dir, "Archives", "ws.db"));
        }

        public void Dispose()
        {
            // Stores are disposed first so that the folder delete comes after every store opened
            // through OpenEvents has been released.
            opened.ForEach(o => o.Dispose());
            // The delete is best effort: an IOException is swallowed so that cleanup never fails a
            // test that already passed.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private ClientReplicaEvents OpenEvents()
        {
            var events = new ClientReplicaEvents(dbInfo);
            // Load runs before the store is returned, so a store opened on an existing file
            // already holds its rows, as every reopen check relies on.
            events.Load();
            opened.Add(events);
            return events;
        }

        /// <summary>
        /// Only the events store is tracked for disposal. userIgnores fill the second list of the
        /// PathFilter and the first list stays empty, so a test without patterns filters nothing.
        /// </summary>
        private ClientReplicaChanges OpenChanges(out ClientReplicaEvents events, out IgnoredEvents ignored, out UnhandledEvents unhandled, params string[] userIgnores)
        {
            events = OpenEvents();
            ignored = new IgnoredEvents(dbInfo);
            unhandled = new UnhandledEvents(dbInfo);
            var filter = new SoldeLor.Client.Filter.PathFilter(new List<string>(), userIgnores.ToList());
            return new ClientReplicaChanges(events, filter, ignored, unhandled, "ws");
        }

        /// <summary>
        /// The defaults describe a local-side file, and tests pass side or node only where the case
        /// depends on them.
        /// </summary>
        private static IClientEventInfo Info(string path, EventType type, SyncPathType side = SyncPathType.Local, IO.NodeType node = IO.NodeType.File)
        {
            return new ClientEventInfo(path, type, node) { SyncType = side };
        }

        /// <summary>
        /// Wraps a local file event in an Event that is not yet stored, the form SaveEvents and
        /// UnhandledEvents.Create take.
        /// </summary>
        private static Event NewEvent(string path, EventType type)
        {
            return new Event(Info(path, type));
        }

        [Fact]
        public void Events_are_created_updated_and_read_back_after_reopening_the_file()
        {
            var events = OpenEvents();
            Event created = events.Create("docs/a.txt", Info("docs/a.txt", EventType.New));
            // A new event gets a non-empty ID and starts as ToSync.
            Assert.False(string.IsNullOrEmpty(created.ID));
            Assert.Equal(SyncStatus.ToSync, created.GetSyncStatus());

            // A second Create on the same path adds no row: after reopening there is still a
            // single event with the first ID, now carrying the later type DataUpdated.
            events.Create("docs/a.txt", Info("docs/a.txt", EventType.DataUpdated));
            events.UpdateStatus("docs/a.txt", SyncStatus.Syncing);
            // The first store is disposed before the reopen, so the second one has to read
            // everything back from the file.
            events.Dispose();

            var reopened = OpenEvents();
            Event stored = Assert.Single(reopened.GetAll());
            Assert.Equal(created.ID, stored.ID);
            Assert.Equal(EventType.DataUpdated, stored.GetEventType());
            Assert.Equal(SyncStatus.Syncing, stored.GetSyncStatus());
            // Parent is derived from the path: for docs/a.txt it is docs.
            Assert.Equal("docs", stored.Parent);
        }

        [Fact]
        public void Filtered_paths_are_ignored_and_events_move_between_ignored_and_active()
        {
            var changes = OpenChanges(out var events, out var ignored, out _, @"\.tmp$");

            List<Event> created = changes.CreateEvents(new List<IClientEventInfo> { Info("a.txt", EventType.New), Info("b.tmp", EventType.New) }, true);
            Assert.Equal("a.txt", Assert.Single(created).Path);
            Assert.Equal("b.tmp", Assert.Single(ignored.GetAll()).Path);

            // Moving a.txt out of the events table leaves it empty and puts a.txt next to b.tmp in
            // ignores; the order is sorted because the table order is not asserted.
            changes.MoveFromEventsToIgnores(new[] { "a.txt" });
            Assert.Empty(events.GetAll());
            Assert.Equal(new[] { "a.txt", "b.tmp" }, ignored.GetAll().Select(i => i.Path).OrderBy(p => p));

            changes.MoveFromIgnoresToEvents(new[] { "a.txt" });
            // After moving back, a.txt keeps its original type New. Fresh store objects read the
            // file, so the move is persisted and b.tmp stays ignored.
            Assert.Equal(EventType.New, Assert.Single(OpenEvents().GetAll()).GetEventType());
            Assert.Equal("b.tmp", Assert.Single(new IgnoredEvents(dbInfo).GetAll()).Path);
        }

        [Fact]
        public void Recursive_delete_removes_the_folder_and_its_children_but_not_siblings()
        {
            var changes = OpenChanges(out var events, out var ignored, out _);
            // dir has a direct child and one nested two levels deep. The sibling dir2 begins with
            // the same letters and must not count as part of the tree.
            changes.CreateEvents(new List<IClientEventInfo>
            {
                Info("dir", EventType.New, node: IO.NodeType.Directory), Info("dir/x", EventType.New),
                Info("dir/sub/y", EventType.New), Info("dir2/z", EventType.New)
            }, true);
            // An ignored entry under dir is also part of the tree to delete.
            ignored.Create(new List<string> { "dir/i" }, Info("dir/i", EventType.New));

            List<Event> deleted = changes.DeleteEventsRecursive("dir");

            // Three events are returned: dir, dir/x and dir/sub/y. The ignored dir/i is cleared
            // from its own table but not counted, and dir2/z survives both in the cache and in the
            // file.
            Assert.Equal(3, deleted.Count);
            Assert.Equal("dir2/z", Assert.Single(events.GetAll()).Path);
            Assert.Empty(ignored.GetAll());
            Assert.Equal("dir2/z", Assert.Single(OpenEvents().GetAll()).Path);
        }

        [Fact]
        public void Saved_changes_merge_with_stored_events_of_their_path()
        {
            var changes = OpenChanges(out var events, out _, out _);
            // Seeds two stored events for the later batches to merge with.
            changes.SaveEvents(new List<Event> { NewEvent("gone.txt", EventType.New), NewEvent("kept.txt", EventType.DataUpdated) });

            // Created then deleted before syncing: nothing is left to sync.
            changes.SaveEvents(new List<Event> { NewEvent("gone.txt", EventType.Deleted) });
            // Changed then deleted: the deletion replaces the change.
            List<Event> saved = changes.SaveEvents(new List<Event> { NewEvent("kept.txt", EventType.Deleted) });

            // The last batch returns only the merged kept.txt deletion.
            Assert.Equal(EventType.Deleted, Assert.Single(saved).GetEventType());
            // The file holds only kept.txt as Deleted, and gone.txt has no row left at all.
            Assert.Equal(new[] { "kept.txt:Deleted" }, OpenEvents().GetAll().Select(e => $"{e.Path}:{e.EventType}"));
            // The cached view and a fresh read of the file have the same count, so the merges
            // changed both.
            Assert.Equal(events.GetAll().Count, OpenEvents().GetAll().Count);
        }

        [Fact]
        public void Node_events_become_client_events_except_those_to_skip()
        {
            // The path factories are global state, so they are set here before any node path is
            // built with them.
            IO.Path.GlobalPathFactory.SetFactories(new IO.filesystem.windows.Path.WindowsRootlessPathFactory(), new IO.filesystem.windows.Path.WindowsRelativePathFactory());
            var changes = OpenChanges(out var events, out _, out _);
            string root = Path.Combine(dir, "root") + Path.DirectorySeparatorChar;
            // Builds a local New event for a file under root. The node has a null parent, and the
            // skip flag marks an event the change layer should pass over.
            INodeEvent Node(string name, bool skip) => new NodeEvent(new FileNode(null, IO.Path.GlobalPathFactory.GetRootless().CreateFromRelativePath(root, name)), EventType.New, SyncPathType.Local) { SkipEventCreation = skip };

            // ToList materialises the result so that every assertion sees the same list of handled
            // events.
            List<Event> handled = changes.HandleEvents(new List<INodeEvent> { Node("new.txt", false), Node("known.txt", true) }).ToList();

            Event stored = Assert.Single(OpenEvents().GetAll());
            Assert.Equal("new.txt", Assert.Single(handled).Path);
            // Only new.txt is stored and returned, and the stored local event is marked
            // FromClient.
            Assert.Equal(SyncDirection.FromClient, stored.GetSyncDirection());
        }

        [Fact]
        public void Unhandled_events_are_saved_with_the_next_batch_and_leave_the_queue()
        {
            var changes = OpenChanges(out var events, out _, out var unhandled);
            unhandled.Create(new List<Event> { NewEvent("late.txt", EventType.New) });
            // A second store opened on the file sees late.txt, so the queued event is persisted.
            Assert.Single(new UnhandledEvents(dbInfo).GetAll());

            // Saving any batch also takes the queued events along: both paths end up stored and
            // the queue ends empty.
            changes.SaveEvents(new List<Event> { NewEvent("now.txt", EventType.New) });

            Assert.Equal(new[] { "late.txt", "now.txt" }, OpenEvents().GetAll().Select(e => e.Path).OrderBy(p => p));
            Assert.Empty(unhandled.GetAll());
        }

        [Fact]
        public void Queued_watcher_events_keep_their_utc_time_until_cleared()
        {
            // The value is marked UTC so the check below can tell whether the kind survives the
            // round trip through SQLite.
            var when = new DateTime(2026, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            using (var uow = new SoldeLor.Client.DB.ClientUnitOfWork(dbInfo))
            {
                uow.UnhandledFileSystemEvents.Add(new SoldeLor.Client.DB.UnhandledFileSystemEvent { Path = "w.txt", NodeType = "File", EventType = "New", RenameCandidate = "False", CreationTime = when });
                // Complete commits the raw queued row before a second unit of work reads it.
                uow.Complete();
            }
            using (var uow = new SoldeLor.Client.DB.ClientUnitOfWork(dbInfo))
            {
                // Clearing returns the queued rows and removes them. The timestamp comes back
                // equal and still marked UTC, and the table count drops to zero.
                var cleared = Assert.Single(uow.UnhandledFileSystemEvents.ClearUnhandledFileSystemEvents());
                Assert.Equal(DateTimeKind.Utc, cleared.CreationTime.Kind);
                Assert.Equal(when, cleared.CreationTime);
                Assert.Equal(0, uow.UnhandledFileSystemEvents.Count());
            }
        }

        [Fact]
        public void Normalizing_keeps_one_event_per_path_in_database_and_cache()
        {
            var events = OpenEvents();
            events.Create("n.txt", Info("n.txt", EventType.New, SyncPathType.Local));
            // Two creates on n.txt from different sides. Normalizing returns true and keeps one
            // event, the DataUpdated, with the same ID in the cache and in the file.
            events.Create("n.txt", Info("n.txt", EventType.DataUpdated, SyncPathType.Remote));

            Assert.True(events.NormalizeExistingPathEvents(events.GetByPath("n.txt")));

            Event kept = Assert.Single(events.GetAll());
            Assert.Equal(EventType.DataUpdated, kept.GetEventType());
            Assert.Equal(kept.ID, Assert.Single(OpenEvents().GetAll()).ID);
        }

        [Fact]
        public void Deleting_a_folder_tree_keeps_nodes_its_name_matches_only_as_a_wildcard()
        {
            using (var uow = new SoldeLor.Client.DB.ClientUnitOfWork(dbInfo))
            {
                // The keys a_b and c% contain the LIKE wildcards _ and %. Read as patterns, a_b/
                // would also match acb/y and c%/ would also match cd/w.
                foreach (var key in new[] { "a_b", "a_b/x", "acb/y", "c%/z", "cd/w" })
                    uow.Nodes.Add(new SoldeLor.DB.Models.Node { WorkspaceName = "ws", Path = key, PathKey = key, Type = "File" });
                uow.Complete();
                // Each call removes the key and its children: a_b, a_b/x and c%/z go, while acb/y
                // and cd/w, which those names match only as wildcards, remain.
                uow.Nodes.DeleteTreeByPathKey("a_b", "ws");
                uow.Nodes.DeleteTreeByPathKey("c%", "ws");
            }
            using (var uow = new SoldeLor.Client.DB.ClientUnitOfWork(dbInfo))
                Assert.Equal(new[] { "acb/y", "cd/w" }, uow.Nodes.GetAll().Select(n => n.PathKey).OrderBy(k => k));
        }
    }
}
