/*
 * Builds a ClientLocalReplica over a fresh temp folder and its own SQLite database. It wires the
 * pieces the replica needs: event store, change set, archive, file system actions, indexer and
 * initializer. All of them share one SqliteInfo and one path filter built from the system ignores.
 * Tests write files through Write, call replica methods, and read the stored events through
 * Replica or Events. Dispose closes the replica and event store before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using DB.Data.Connection;
using IO.filesystem.windows.Path;
using IO.Path;
using SoldeLor.Client.Event;
using SoldeLor.Client.Indexing;
using SoldeLor.Client.Replica;
using SoldeLor.Client.Events;
using SoldeLor.ClientEvent;
using SoldeLor.ClientReplica;
using SoldeLor.FileSystem;

namespace SoldeLor.Tests.Sync
{
    using Path = System.IO.Path;

    /// <summary>
    /// A workspace folder with its own database, opened as the service opens a vault's local
    /// replica.
    /// </summary>
    public sealed class LocalReplicaFixture : IDisposable
    {
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "soldelor-sync-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The folder is always named "ws", whatever workspace name the constructor receives; that
        /// name only names the database file and the replica.
        /// </summary>
        public string Root => Path.Combine(Dir, "ws");
        public ClientLocalReplica Replica { get; }
        public ClientReplicaEvents Events { get; }

        static LocalReplicaFixture()
        {
            // The static constructor sets the global path factories once, before any fixture
            // builds paths.
            GlobalPathFactory.SetFactories(new WindowsRootlessPathFactory(), new WindowsRelativePathFactory());
        }

        public LocalReplicaFixture(string workspace = "ws")
        {
            Directory.CreateDirectory(Root);
            // The database file lives at Dir/Archives/<workspace>.db, outside the workspace
            // folder.
            var info = new SqliteInfo(Path.Combine(Dir, "Archives", workspace + ".db"));
            var fileSystem = new System.IO.Abstractions.FileSystem();
            var root = new LocalRootNode(fileSystem.DirectoryInfo.FromDirectoryName(Root));
            var pathFactory = new WindowsPathFactory(root.Path);
            // The filter uses the system ignores' watcher patterns and no extra patterns.
            var filter = new SoldeLor.Client.Filter.PathFilter(global::Client.Ignores.SystemIgnoresProvider.GetAll().ConvertAll(i => i.FSWatcherPattern), new List<string>());
            Events = new ClientReplicaEvents(info);
            // Stored events are loaded before the change set that writes through them is built.
            Events.Load();
            var changes = new ClientReplicaChanges(Events, filter, new IgnoredEvents(info), new UnhandledEvents(info), workspace);
            var archive = new ClientArchive(root, workspace, info);
            var actions = new FilesystemActionsNew(root, fileSystem, pathFactory);
            var indexer = new ClientIndexer(null, root, archive, workspace, new ClientIndexInfo(), filter, pathFactory, new PathsToIndex(info), changes, info, actions);
            var initializer = new ClientLocalReplicaInitializer
            {
                Info = info,
                Root = fileSystem.DirectoryInfo.FromDirectoryName(Root),
                WorkspaceName = workspace,
                Filter = filter,
                TempDirectoryPath = Path.Combine(Root, ".Sync") + Path.DirectorySeparatorChar
            };
            Replica = new ClientLocalReplica(initializer, root, pathFactory, Events, changes, indexer, archive, actions, null, null);
            // File system actions are set up after the replica exists, before any test uses it.
            Replica.InitialiseFileSystemActions();
        }

        public string Write(string relative, string content)
        {
            var path = Path.Combine(Root, relative);
            // Parent folders are created first, so nested relative paths such as docs/a.txt work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            Replica.Dispose();
            Events.Dispose();
            // IOExceptions while deleting the folder are swallowed, so cleanup never fails a test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
