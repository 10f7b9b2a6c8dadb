// Stand-in for the product's sync server: one workspace as the server keeps it. Not product code.
//
// The workspace's files are a real folder (<root>/<workspace>/). Beside it the server keeps, in
// <root>/.state/<workspace>.json, the node list it last saw and, for every client location that
// syncs the workspace, the queue of events that location has not fetched yet. A change made by a
// connection is queued for the other locations; a change made in the folder by anything else
// (a file copied there by hand, standing for another client) is found by Rescan and queued for all.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using IO;
using Newtonsoft.Json;
using SoldeLor;
using SoldeLor.DB;
using DbEvent = SoldeLor.DB.Models.Event;

namespace SoldeLor.Stubs.SyncServer
{
    public class StoredNode
    {
        public NodeType Type;
        public long Size;
        public long WriteTicks;
    }

    public class WorkspaceState
    {
        public Dictionary<string, StoredNode> Nodes = new Dictionary<string, StoredNode>();
        /// <summary>Location ID -> events that location has not confirmed yet.</summary>
        public Dictionary<string, List<DbEvent>> Queues = new Dictionary<string, List<DbEvent>>();
        /// <summary>Location ID -> IDs of the events handed out by its last GetNewEvents.</summary>
        public Dictionary<string, List<string>> Sent = new Dictionary<string, List<string>>();
        public DateTime LastUpdateUtc = DateTime.UtcNow;
    }

    public class ServerWorkspace
    {
        private readonly string statePath;
        private readonly Dictionary<string, Tuple<long, long, string>> hashes = new Dictionary<string, Tuple<long, long, string>>();

        public string Name { get; }
        public string Folder { get; }
        public WorkspaceState State { get; private set; }
        public object SyncRoot { get; } = new object();

        public ServerWorkspace(string pRoot, string pName)
        {
            Name = pName;
            Folder = Path.Combine(pRoot, pName);
            statePath = Path.Combine(pRoot, ".state", pName + ".json");
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(Path.GetDirectoryName(statePath));
            State = File.Exists(statePath)
                ? JsonConvert.DeserializeObject<WorkspaceState>(File.ReadAllText(statePath))
                : new WorkspaceState { Nodes = Scan() };
            Save();
        }

        public static string Normalize(string pRelative) =>
            string.Join("/", (pRelative ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));

        public string FullPath(string pRelative)
        {
            string relative = Normalize(pRelative);
            string full = Path.GetFullPath(Path.Combine(Folder, relative));
            if (!full.StartsWith(Path.GetFullPath(Folder), StringComparison.Ordinal))
                throw new UnauthorizedAccessException("Path leaves the workspace: " + pRelative);
            return full;
        }

        public bool IsFile(string pRelative) => File.Exists(FullPath(pRelative));

        public bool IsDirectory(string pRelative) => Directory.Exists(FullPath(pRelative));

        public void Save()
        {
            string temp = statePath + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(State));
            if (File.Exists(statePath))
                File.Delete(statePath);
            File.Move(temp, statePath);
        }

        /// <summary>
        /// The files and folders now in the workspace folder.
        /// </summary>
        private Dictionary<string, StoredNode> Scan()
        {
            var nodes = new Dictionary<string, StoredNode>();
            string root = Path.GetFullPath(Folder);
            foreach (string entry in Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories))
            {
                string relative = Normalize(entry.Substring(root.Length));
                var info = new FileInfo(entry);
                bool directory = (info.Attributes & FileAttributes.Directory) != 0;
                nodes[relative] = new StoredNode
                {
                    Type = directory ? NodeType.Directory : NodeType.File,
                    Size = directory ? 0 : info.Length,
                    WriteTicks = directory ? 0 : info.LastWriteTimeUtc.Ticks
                };
            }
            return nodes;
        }

        public JsonNodeInfo NodeInfo(string pRelative)
        {
            string relative = Normalize(pRelative);
            string full = FullPath(relative);
            bool directory = Directory.Exists(full);
            if (!directory && !File.Exists(full))
                return null;
            FileSystemInfo info = directory ? (FileSystemInfo)new DirectoryInfo(full) : new FileInfo(full);
            return new JsonNodeInfo
            {
                RelativePath = relative,
                Type = directory ? NodeType.Directory : NodeType.File,
                Hidden = info.Name.StartsWith("."),
                ReadOnly = (info.Attributes & FileAttributes.ReadOnly) != 0,
                Size = directory ? 0 : ((FileInfo)info).Length,
                Hash = directory ? null : Hash(relative),
                CreationTimeUtc = ToUnix(info.CreationTimeUtc),
                LastWriteTimeUtc = ToUnix(info.LastWriteTimeUtc)
            };
        }

        public List<JsonNodeInfo> Children(string pRelative)
        {
            string full = FullPath(pRelative);
            return Directory.EnumerateFileSystemEntries(full)
                .Select(e => NodeInfo(Normalize(pRelative) + "/" + Path.GetFileName(e)))
                .Where(n => n != null)
                .ToList();
        }

        /// <summary>
        /// Lowercase hex MD5 of the file's content, recomputed when size or write time change.
        /// </summary>
        public string Hash(string pRelative)
        {
            var info = new FileInfo(FullPath(pRelative));
            if (hashes.TryGetValue(pRelative, out var known) && known.Item1 == info.Length && known.Item2 == info.LastWriteTimeUtc.Ticks)
                return known.Item3;
            string hash;
            using (var md5 = MD5.Create())
            using (var stream = info.OpenRead())
                hash = string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            hashes[pRelative] = Tuple.Create(info.Length, info.LastWriteTimeUtc.Ticks, hash);
            return hash;
        }

        public static int ToUnix(DateTime pUtc) => (int)Math.Max(0, (pUtc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);

        public static DateTime FromUnix(int pSeconds) => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(pSeconds);

        /// <summary>
        /// A location that syncs this workspace from now on gets the events of later changes.
        /// Returns false when the location was not known yet (it must sync fully first).
        /// </summary>
        public bool Register(string pLocationID)
        {
            if (State.Queues.ContainsKey(pLocationID))
                return true;
            State.Queues[pLocationID] = new List<DbEvent>();
            Save();
            return false;
        }

        /// <summary>
        /// Takes the node list again from the folder after a connection changed a path.
        /// </summary>
        public void Recorded(string pRelative, NodeType pType, EventType pEventType, string pOriginLocation)
        {
            string relative = Normalize(pRelative);
            State.Nodes = Scan();
            Queue(relative, pType, pEventType, pOriginLocation);
            Save();
        }

        /// <summary>
        /// Compares the folder with the node list; every difference is a change made outside the
        /// server's connections and is queued for all locations. Returns the changed paths.
        /// </summary>
        public List<string> Rescan()
        {
            var now = Scan();
            var old = State.Nodes;
            var changed = new List<string>();
            foreach (var entry in now.OrderBy(e => e.Key.Count(c => c == '/')).ThenBy(e => e.Key))
            {
                if (!old.TryGetValue(entry.Key, out StoredNode before) || before.Type != entry.Value.Type)
                {
                    if (before != null)
                        Queue(entry.Key, before.Type, EventType.Deleted, null);
                    Queue(entry.Key, entry.Value.Type, EventType.New, null);
                    changed.Add(entry.Key);
                }
                else if (entry.Value.Type == NodeType.File && (before.Size != entry.Value.Size || before.WriteTicks != entry.Value.WriteTicks))
                {
                    Queue(entry.Key, NodeType.File, EventType.DataUpdated, null);
                    changed.Add(entry.Key);
                }
            }
            // Only the topmost deleted path: its children go with it.
            foreach (var entry in old.Where(e => !now.ContainsKey(e.Key)).OrderBy(e => e.Key))
            {
                string parent = Path.GetDirectoryName(entry.Key)?.Replace('\\', '/') ?? "";
                if (parent.Length > 0 && !now.ContainsKey(parent) && old.ContainsKey(parent))
                    continue;
                Queue(entry.Key, entry.Value.Type, EventType.Deleted, null);
                changed.Add(entry.Key);
            }
            if (changed.Count > 0)
            {
                State.Nodes = now;
                Save();
            }
            return changed;
        }

        private void Queue(string pRelative, NodeType pType, EventType pEventType, string pOriginLocation)
        {
            State.LastUpdateUtc = DateTime.UtcNow;
            foreach (var queue in State.Queues.Where(q => q.Key != pOriginLocation))
            {
                var evnt = new DbEvent
                {
                    ID = Guid.NewGuid().ToString(),
                    Path = pRelative,
                    PathKey = pRelative.ToLowerInvariant(),
                    Parent = Normalize(Path.GetDirectoryName(pRelative)),
                    WorkspaceName = Name,
                    LocationId = pOriginLocation ?? ""
                };
                evnt.SetNodeType(pType);
                evnt.SetEventType(pEventType);
                evnt.SetSyncType(SyncPathType.Remote);
                evnt.SetSyncStatus(SyncStatus.ToSync);
                queue.Value.Add(evnt);
            }
        }
    }
}
