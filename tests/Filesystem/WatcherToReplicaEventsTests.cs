/*
 * Drives the Windows watcher wrapper over a real temp folder and checks the replica events that
 * come out of EventConverter and, in the first test, the client PathFilter. A RealProxy answers
 * the four replica members the wrapper calls and throws for any other. Listener callbacks push
 * events into a blocking collection, and Expect drains them into a list until a match turns up or
 * ten seconds pass. The second test covers changes made while cancelled: they must reach no
 * listener, survive a start whose listener throws, and be replayed on a later start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using DB.Data.Connection;
using GlobalPathFactory = IO.Path.GlobalPathFactory;
using IO.filesystem.windows.Path;
using SoldeLor.Cancellation;
using SoldeLor.Client.Replica;
using SoldeLor.DB;
using SoldeLor.Event;
using SoldeLor.FilesystemChanges;
using SoldeLor.FilesystemChanges.Windows;
using Xunit;
using Path = System.IO.Path;

namespace SoldeLor.Tests.Filesystem
{
    /// <summary>
    /// A real watcher over a temp folder, through the SoldeLor.FilesystemChanges.Windows/SoldeLor.FilesystemChanges wrapper, the EventConverter and the
    /// client PathFilter: the changes arrive as the replica events the converter promises.
    /// </summary>
    public class WatcherToReplicaEventsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "soldelor-fsw-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled from watcher callbacks and drained only by Expect.
        /// </summary>
        private readonly BlockingCollection<IReplicaEvent> received = new BlockingCollection<IReplicaEvent>();
        /// <summary>
        /// Keeps every drained event, so a later Expect can still match an event that arrived out
        /// of order.
        /// </summary>
        private readonly List<IReplicaEvent> seen = new List<IReplicaEvent>();

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// The workspace replica as the wrapper sees it: its name, database, root and paths.
        /// </summary>
        private class LocalReplica : RealProxy
        {
            private readonly string root;
            private readonly ISqlLiteInfo dbInfo;

            /// <summary>
            /// The transparent proxy implements IClientLocalReplica.
            /// </summary>
            public LocalReplica(string root, ISqlLiteInfo dbInfo) : base(typeof(IClientLocalReplica))
            {
                this.root = root;
                this.dbInfo = dbInfo;
            }

            /// <summary>
            /// Answers by member name, where property reads arrive as get_ methods. Any member not
            /// listed throws NotSupportedException, so an unplanned call fails the test.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result;
                switch (call.MethodName)
                {
                    case "get_WorkspaceName": result = "ws"; break;
                    case "get_DbInfo": result = dbInfo; break;
                    // The root node uses root both as the root and as the absolute path.
                    case "get_Root": result = new SoldeLor.DirectoryNode(null, WindowsPath.CreateFromAbsolutePath(root, root)); break;
                    // Resolves the relative path passed as the first argument against root.
                    case "GetIPathFromRelativePath": result = WindowsPath.CreateFromRelativePath(root, (string)call.Args[0]); break;
                    default: throw new NotSupportedException(call.MethodName);
                }
                // Wraps the result in a return message with no out arguments.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Returns the first event in seen with the given type and relative path that also passes
        /// the optional predicate. Otherwise it takes more events from received until one matches,
        /// and fails with the list seen so far once ten seconds pass.
        /// </summary>
        private IReplicaEvent Expect(ReplicaEventType type, string relative, Func<IReplicaEvent, bool> also = null)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            while (true)
            {
                var match = seen.FirstOrDefault(e => e.EventType == type && e.Path.Relative == relative && (also == null || also(e)));
                if (match != null)
                    return match;
                var wait = deadline - DateTime.Now;
                IReplicaEvent next = null;
                // TryTake is given only the remaining time, so the total wait stays within the
                // deadline; once the time is spent, the short-circuit skips TryTake and the
                // assertion fails.
                Assert.True(wait > TimeSpan.Zero && received.TryTake(out next, wait),
                    $"no {type} event for {relative}; seen: {string.Join(", ", seen)}");
                // Events that do not match are kept for later Expect calls.
                seen.Add(next);
            }
        }

        [Fact]
        public void CreatedChangedRenamedDeletedFileArrivesAsReplicaEventsWithoutIgnoredPaths()
        {
            // The path factories are global, so they are set before any path is built.
            GlobalPathFactory.SetFactories(new WindowsRootlessPathFactory(), new WindowsRelativePathFactory());
            string root = Directory.CreateDirectory(Path.Combine(dir, "root")).FullName;
            var dbInfo = new SqliteInfo(Path.Combine(dir, "Archives", "ws.db"));
            var replica = (IClientLocalReplica)new LocalReplica(root, dbInfo).GetTransparentProxy();
            // \.tmp$ goes in the first list and \.bak$ in the second, matching the text written
            // into x.tmp and c.bak below.
            var filter = new SoldeLor.Client.Filter.PathFilter(new List<string> { @"\.tmp$" }, new List<string> { @"\.bak$" });

            using (var wrapper = new WindowsFileSystemWatcherWrapper(replica, 0.2, 16384))
            {
                Assert.True(wrapper.Initialize());
                // The handler is attached after Initialize and before Start; each batch is
                // converted, filtered and queued.
                wrapper.PathsChanged += (o, e) =>
                {
                    foreach (var replicaEvent in filter.Filter(EventConverter.Convert(e.Changes)))
                        received.Add(replicaEvent);
                };
                Assert.True(wrapper.Start());

                string a = Path.Combine(root, "a.txt"), b = Path.Combine(root, "b.txt");
                File.WriteAllText(a, "one");
                Expect(ReplicaEventType.Create, "a.txt");
                File.AppendAllText(a, "two");
                Expect(ReplicaEventType.Change, "a.txt");

                // Both ignored files are written while the watcher runs, so the final check covers
                // both filter lists.
                File.WriteAllText(Path.Combine(root, "x.tmp"), "system ignore");
                File.WriteAllText(Path.Combine(root, "c.bak"), "user ignore");
                File.Move(a, b);
                // Windows reports a rename (an Idle and a Create, both rename candidates); Mono's
                // inotify watcher reports a delete and a create.
                Expect(ReplicaEventType.Create, "b.txt");
                // The directory separator selects the platform: a backslash means Windows and an
                // Idle for the old name, otherwise a Delete.
                Expect(Path.DirectorySeparatorChar == '\\' ? ReplicaEventType.Idle : ReplicaEventType.Delete, "a.txt");

                File.Delete(b);
                Expect(ReplicaEventType.Delete, "b.txt");
                Assert.True(wrapper.Stop());
            }

            // Only the events Expect drained are checked; anything still in received is not.
            Assert.DoesNotContain(seen, e => e.Path.Relative == "x.tmp" || e.Path.Relative == "c.bak");
        }

        [Fact]
        public void ChangesWhileCancelledAreStoredAndReplayedOnTheNextStart()
        {
            GlobalPathFactory.SetFactories(new WindowsRootlessPathFactory(), new WindowsRelativePathFactory());
            string root = Directory.CreateDirectory(Path.Combine(dir, "root")).FullName;
            var dbInfo = new SqliteInfo(Path.Combine(dir, "Archives", "ws.db"));
            var replica = (IClientLocalReplica)new LocalReplica(root, dbInfo).GetTransparentProxy();

            using (var cancelled = new WindowsFileSystemWatcherWrapper(replica, 0.2))
            {
                Assert.True(cancelled.Initialize());
                cancelled.PathsChanged += (o, e) => { foreach (var ev in EventConverter.Convert(e.Changes)) received.Add(ev); };
                Assert.True(cancelled.Start());
                // Cancelling right after Start means the write below must not reach the listener.
                cancelled.Cancel(new CancellationInfo("test", "service stops"));
                File.WriteAllText(Path.Combine(root, "late.txt"), "x");
                // Gives the watcher a second to see the write before Flush and Stop.
                System.Threading.Thread.Sleep(1000);
                Assert.True(cancelled.Flush());
                Assert.True(cancelled.Stop());
            }
            // Nothing was raised while cancelled, and the next starts read the stored change from
            // the same database.
            Assert.Empty(received);

            // A start whose listener throws on the replay keeps the stored changes.
            using (var failing = new WindowsFileSystemWatcherWrapper(replica, 0.2))
            {
                Assert.True(failing.Initialize());
                // The throwing listener makes the replay at this start fail.
                failing.PathsChanged += (o, e) => throw new InvalidOperationException("listener fails");
                Assert.True(failing.Start());
                Assert.True(failing.Stop());
            }

            using (var next = new WindowsFileSystemWatcherWrapper(replica, 0.2))
            {
                Assert.True(next.Initialize());
                next.PathsChanged += (o, e) => { foreach (var ev in EventConverter.Convert(e.Changes)) received.Add(ev); };
                Assert.True(next.Start());
                // A third start with a working listener still replays late.txt, so the failed
                // replay did not drop the stored change.
                Expect(ReplicaEventType.Create, "late.txt");
                Assert.True(next.Stop());
            }
        }
}
}
