// Stand-in for the product's sync server (the WebSocket server the client's remote replica talks
// to). Not product code. It speaks the client's own message layer (Messaging, SoldeLor.Messaging messages)
// over Connection.WebSocketSharp's WebSocket server, accepts an Auth only for a token the controller stand-in issued
// to that account, and answers every request from the workspace folders and lists it keeps
// (ServerWorkspace). Changes are queued as events for the other locations and announced to the
// subscribed connections with a WorkspaceUpdated push.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IO;
using MelneVel.DornevioFile;
using Messaging.Client;
using Messaging.Enum;
using Messaging.Request;
using Messaging.Response;
using Messaging.Server;
using Newtonsoft.Json;
using SoldeLor.DB;
using SoldeLor.Messaging.Enum;
using SoldeLor.Shared.Messaging.Messages.Objects;
using Req = SoldeLor.Messaging.Messages.Request;
using Res = SoldeLor.Messaging.Messages.Response;
using Subscribe = SoldeLor.Messaging.Messages.Events.Subscribe;
using UnSubscribe = SoldeLor.Messaging.Messages.Events.UnSubscribe;
using Pushed = SoldeLor.Messaging.Messages.Events.Event;

namespace SoldeLor.Stubs.SyncServer
{
    public class SyncServerHost
    {
        private const int ChunkSize = 1024 * 1024;

        private readonly string root;
        private readonly string controllerStore;
        private readonly ConcurrentDictionary<string, ServerWorkspace> workspaces = new ConcurrentDictionary<string, ServerWorkspace>();
        private readonly ConcurrentDictionary<Guid, HashSet<string>> accounts = new ConcurrentDictionary<Guid, HashSet<string>>();
        private readonly ConcurrentDictionary<Guid, HashSet<string>> subscriptions = new ConcurrentDictionary<Guid, HashSet<string>>();
        private readonly ConcurrentDictionary<Guid, string> lastWorkspace = new ConcurrentDictionary<Guid, string>();
        private global::Messaging.Server.SyncServer server;
        private Timer rescanTimer;
        private readonly object rescanGate = new object();
        private string lastLocks = "";

        public SyncServerHost(string pRoot, string pControllerStore)
        {
            root = Path.GetFullPath(pRoot);
            controllerStore = pControllerStore;
            Directory.CreateDirectory(root);
        }

        public void Start(int pPort)
        {
            SSLTcpLib.ConnectionFactory.SetConnection<Connection.WebSocketSharp.ConnectionProvider>();
            server = new global::Messaging.Server.SyncServer(SSLTcpLib.ConnectionFactory.GetServer());
            server.RequestReceived += (client, request) => Task.Run(() => Answer(client, request));
            server.ClientDisconnected += client =>
            {
                accounts.TryRemove(client.ID, out _);
                subscriptions.TryRemove(client.ID, out _);
                lastWorkspace.TryRemove(client.ID, out _);
            };
            server.Start(IPAddress.Loopback, pPort, 30);
            foreach (string folder in Directory.GetDirectories(root).Where(d => !Path.GetFileName(d).StartsWith(".")))
                Workspace(Path.GetFileName(folder));
            // One rescan at a time: while an upload holds a workspace, the waiting rescan is not
            // joined by one more blocked pool thread each second.
            rescanTimer = new Timer(_ => { if (Monitor.TryEnter(rescanGate)) try { RescanAll(); } finally { Monitor.Exit(rescanGate); } }, null, 1000, 1000);
            Console.WriteLine("Sync server stand-in on ws://127.0.0.1:" + pPort + "/, workspaces in " + root);
        }

        public void Stop()
        {
            rescanTimer?.Dispose();
            server?.Stop();
        }

        private ServerWorkspace Workspace(string pName) =>
            workspaces.GetOrAdd(pName, name => new ServerWorkspace(root, name));

        private static string Location(ISyncClient pClient) => pClient.ClientInfo?.LocationID ?? pClient.ID.ToString();

        /// <summary>
        /// Changes made in the folders by hand, and lock changes in locks.json, go to the
        /// subscribed connections.
        /// </summary>
        private void RescanAll()
        {
            ApplyMoves();
            foreach (var workspace in workspaces.Values)
            {
                List<string> changed;
                lock (workspace.SyncRoot)
                {
                    try { changed = workspace.Rescan(); }
                    catch (IOException) { continue; }
                }
                if (changed.Count > 0)
                    Announce(workspace.Name, WorkspaceUpdatedType.DataUpdated, changed.First(), null);
            }
            string locksNow = File.Exists(LocksFile) ? File.ReadAllText(LocksFile) : "";
            if (locksNow != lastLocks)
            {
                var before = ParseLocks(lastLocks);
                var after = ParseLocks(locksNow);
                lastLocks = locksNow;
                foreach (var l in after.Where(a => !before.Any(b => b.WorkspaceName == a.WorkspaceName && b.Path == a.Path)))
                    Announce(l.WorkspaceName, WorkspaceUpdatedType.Lock, l.Path, l.LocationID);
                foreach (var l in before.Where(b => !after.Any(a => a.WorkspaceName == b.WorkspaceName && a.Path == b.Path)))
                    Announce(l.WorkspaceName, WorkspaceUpdatedType.UnLock, l.Path, l.LocationID);
            }
        }

        /// <summary>
        /// Moves the storage API (Mv) took on the controller stand-in are carried out in the
        /// workspace folders, once each; the rescan then queues them as delete + new for every
        /// location.
        /// </summary>
        private void ApplyMoves()
        {
            if (!File.Exists(controllerStore))
                return;
            var moves = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(File.ReadAllText(controllerStore))["Moves"] as Newtonsoft.Json.Linq.JArray;
            string appliedFile = Path.Combine(root, ".state", "moves.applied");
            int applied = File.Exists(appliedFile) ? int.Parse(File.ReadAllText(appliedFile)) : 0;
            for (; moves != null && applied < moves.Count; applied++)
            {
                var ws = Workspace((string)moves[applied]["FileserverName"]);
                lock (ws.SyncRoot)
                {
                    string from = ws.FullPath((string)moves[applied]["OldPath"]);
                    string to = ws.FullPath((string)moves[applied]["NewPath"]);
                    if (File.Exists(from))
                        File.Move(from, to);
                    else if (Directory.Exists(from))
                        Directory.Move(from, to);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(appliedFile));
                File.WriteAllText(appliedFile, (applied + 1).ToString());
            }
        }

        private void Announce(string pWorkspace, WorkspaceUpdatedType pType, string pPath, string pOriginLocation)
        {
            var message = new Pushed.WorkspaceUpdated(pWorkspace, pType, pPath, pOriginLocation ?? "", false);
            server.Push(message, c => Location(c) != pOriginLocation
                && subscriptions.TryGetValue(c.ID, out var set) && set.Contains(pWorkspace));
        }

        public string LocksFile => Path.Combine(root, "locks.json");

        private static List<Lock> ParseLocks(string pJson) =>
            string.IsNullOrWhiteSpace(pJson) ? new List<Lock>() : JsonConvert.DeserializeObject<List<Lock>>(pJson) ?? new List<Lock>();

        /// <summary>
        /// Locks in force (Expiry in Unix seconds, still to come).
        /// </summary>
        private List<Lock> Locks(string pWorkspace)
        {
            double now = ServerWorkspace.ToUnix(DateTime.UtcNow);
            return ParseLocks(File.Exists(LocksFile) ? File.ReadAllText(LocksFile) : "")
                .Where(l => l.WorkspaceName == pWorkspace && l.Expiry > now).ToList();
        }

        private bool LockedByOther(string pWorkspace, string pRelative, ISyncClient pClient) =>
            Locks(pWorkspace).Any(l => ServerWorkspace.Normalize(l.Path) == ServerWorkspace.Normalize(pRelative) && l.LocationID != Location(pClient));

        /// <summary>
        /// The token must be one the controller stand-in issued to this account.
        /// </summary>
        private bool TokenIssued(string pAccount, string pToken)
        {
            if (string.IsNullOrEmpty(pToken) || !File.Exists(controllerStore))
                return false;
            var store = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(File.ReadAllText(controllerStore));
            return (store["Tokens"] ?? new Newtonsoft.Json.Linq.JArray()).Any(t =>
                (string)t["Token"] == pToken && ((string)t["ServerUserName"] == pAccount || (string)t["Email"] == pAccount));
        }

        private void Answer(ISyncClient pClient, IRequestMessage pRequest)
        {
            IResponseMessage response;
            try
            {
                response = Handle(pClient, pRequest);
            }
            catch (FileNotFoundException)
            {
                response = new SyncResponseMessage(pRequest.TaskID, ResponseCode.FILE_NOT_FOUND);
            }
            catch (DirectoryNotFoundException)
            {
                response = new SyncResponseMessage(pRequest.TaskID, ResponseCode.PathDoesntExist);
            }
            catch (UnauthorizedAccessException)
            {
                response = new SyncResponseMessage(pRequest.TaskID, ResponseCode.Forbidden);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(pRequest.GetType().Name + " failed: " + e);
                response = new SyncResponseMessage(pRequest.TaskID, ResponseCode.InternalServerError);
            }
            if (response != null)
                pClient.Reply(response);
        }

        private IResponseMessage Handle(ISyncClient pClient, IRequestMessage pRequest)
        {
            Guid id = pRequest.TaskID;
            if (pRequest is Req.Auth auth)
            {
                if (!TokenIssued(auth.AccountName, auth.Token))
                    return new ResponseMessage(id, ResponseCode.NoAccess);
                accounts.GetOrAdd(pClient.ID, _ => new HashSet<string>()).Add(auth.AccountName);
                return new ResponseMessage(id, ResponseCode.OK);
            }
            if (!accounts.TryGetValue(pClient.ID, out var signedOn) || signedOn.Count == 0)
                return new ResponseMessage(id, ResponseCode.NoAccess);

            string location = Location(pClient);
            string wsName = (string)pRequest.GetType().GetProperty("WorkspaceName")?.GetValue(pRequest);
            if (wsName != null)
                lastWorkspace[pClient.ID] = wsName;
            else
                lastWorkspace.TryGetValue(pClient.ID, out wsName);

            switch (pRequest)
            {
                case Req.Logout logout:
                    signedOn.Remove(logout.AccountName);
                    return new ResponseMessage(id, ResponseCode.OK);
                case global::Messaging.Subscribe.SubscribeMessage _ when pRequest is Subscribe.WorkspaceUpdated sub:
                    subscriptions.GetOrAdd(pClient.ID, _ => new HashSet<string>()).Add(sub.WorkspaceName);
                    return new ResponseMessage(id, ResponseCode.OK);
                case UnSubscribe.WorkspaceUpdated unsub:
                    if (subscriptions.TryGetValue(pClient.ID, out var set))
                        set.Remove(unsub.WorkspaceName);
                    return new ResponseMessage(id, ResponseCode.OK);
                case Req.SetGetEventsConfirmation _:
                    ForEachWorkspace(ws =>
                    {
                        if (ws.State.Sent.TryGetValue(location, out var sent) && ws.State.Queues.TryGetValue(location, out var queue))
                        {
                            queue.RemoveAll(e => sent.Contains(e.ID));
                            ws.State.Sent.Remove(location);
                            ws.Save();
                        }
                    });
                    return new ResponseMessage(id, ResponseCode.OK);
                case Req.ClearEvents _:
                    ForEachWorkspace(ws =>
                    {
                        if (ws.State.Queues.TryGetValue(location, out var queue))
                        {
                            queue.Clear();
                            ws.Save();
                        }
                    });
                    return new ResponseMessage(id, ResponseCode.OK);
            }

            if (wsName == null)
                return new SyncResponseMessage(id, ResponseCode.NotFound);
            ServerWorkspace workspace = Workspace(wsName);
            lock (workspace.SyncRoot)
                return HandleInWorkspace(pClient, pRequest, workspace, location);
        }

        private void ForEachWorkspace(Action<ServerWorkspace> pAction)
        {
            foreach (var ws in workspaces.Values)
                lock (ws.SyncRoot)
                    pAction(ws);
        }

        private IResponseMessage HandleInWorkspace(ISyncClient pClient, IRequestMessage pRequest, ServerWorkspace ws, string location)
        {
            Guid id = pRequest.TaskID;
            switch (pRequest)
            {
                case Req.SyncRequest _:
                    return new Res.SyncRequest(id, ResponseCode.OK, Guid.NewGuid().ToString(), true, "");
                case Req.SyncAllowed _:
                    return new Res.SyncAllowed(id, ResponseCode.OK, true, "");
                case Req.FullSyncRequired _:
                    bool known = ws.Register(location);
                    return new Res.FullSyncRequired(id, ResponseCode.OK, !known, known ? "" : "First sync of this location");
                case Req.GetNewEvents _:
                    ws.Register(location);
                    var events = ws.State.Queues[location].ToList();
                    ws.State.Sent[location] = events.Select(e => e.ID).ToList();
                    ws.Save();
                    return new Res.GetNewEvents(id, ResponseCode.OK, events) { NewEventsDStamp = DateTime.UtcNow };
                case Req.SyncReport _:
                    return new Res.SyncReport(id, ResponseCode.OK, (DateTime.UtcNow - ws.State.LastUpdateUtc).TotalSeconds);
                case Req.UpdateArchive _:
                case Req.ReindexPath _:
                case Req.ReindexPaths _:
                    if (ws.Rescan().Count > 0)
                        Announce(ws.Name, WorkspaceUpdatedType.DataUpdated, "", null);
                    return new ResponseMessage(id, ResponseCode.OK);
                case Req.GetLock getLock:
                    var one = Locks(ws.Name).FirstOrDefault(l => ServerWorkspace.Normalize(l.Path) == ServerWorkspace.Normalize(getLock.Path));
                    return one == null ? new Res.GetLock(id, ResponseCode.NotFound) : new Res.GetLock(id, one);
                case Req.GetLocks _:
                    return new Res.GetLocks(id, Locks(ws.Name));
                case Req.GetNode r:
                    return NodeOr(ws, r.RelativePath, n => new Res.GetNode(id, ResponseCode.OK) { Node = n }, () => new Res.GetNode(id, ResponseCode.PathDoesntExist));
                case Req.GetFileNode r:
                    return NodeOr(ws, r.RelativePath, n => n.Type == NodeType.File ? new Res.GetFileNode(id, ResponseCode.OK) { Node = n } : null, () => new Res.GetFileNode(id, ResponseCode.FILE_NOT_FOUND));
                case Req.GetDirectoryNode r:
                    return NodeOr(ws, r.RelativePath, n => n.Type == NodeType.Directory ? new Res.GetDirectoryNode(id, ResponseCode.OK) { Node = n } : null, () => new Res.GetDirectoryNode(id, ResponseCode.DirectoryNotFound));
                case Req.NodeExists r:
                    return new Res.NodeExists(id, ResponseCode.OK, ws.NodeInfo(r.RelativePath) != null);
                case Req.GetNodes r:
                    if (!ws.IsDirectory(r.RelativePath))
                        return new Res.GetNodes(id, ResponseCode.DirectoryNotFound);
                    return new Res.GetNodes(id, ResponseCode.OK) { Nodes = ws.Children(r.RelativePath), ErrorPaths = new Dictionary<string, ResponseCode>(), GetNodesDStamp = DateTime.UtcNow };
                case Req.GetNodeMultiple r:
                    return Multiple(id, r.RelativePaths, p => ws.NodeInfo(p) is JsonNodeInfo n ? new List<JsonNodeInfo> { n } : null);
                case Req.GetNodesMultiple r:
                    return Multiple(id, r.RelativePaths, p => ws.IsDirectory(p) ? ws.Children(p) : null);
                case Req.GetFiles r:
                    return ws.IsDirectory(r.RelativePath)
                        ? new Res.GetFiles(id, ResponseCode.OK) { Files = ws.Children(r.RelativePath).Where(n => n.Type == NodeType.File).ToList() }
                        : new Res.GetFiles(id, ResponseCode.DirectoryNotFound);
                case Req.GetDirectories r:
                    return ws.IsDirectory(r.RelativePath)
                        ? new Res.GetDirectories(id, ResponseCode.OK) { Directories = ws.Children(r.RelativePath).Where(n => n.Type == NodeType.Directory).ToList() }
                        : new Res.GetDirectories(id, ResponseCode.DirectoryNotFound);
                case Req.CalculateFileHash r:
                    return ws.IsFile(r.RelativePath) ? new Res.CalculateFileHash(id, ResponseCode.OK) { Node = ws.NodeInfo(r.RelativePath) } : new Res.CalculateFileHash(id, ResponseCode.FILE_NOT_FOUND);
                case Req.FileDataRequest r:
                    return new Res.FileDataRequest(id, ResponseCode.OK, Read(ws.FullPath(r.RelativePath), r.StartByte, r.StopByte));
                case Req.GetFileSignature r:
                    return new Res.GetFileSignature(id, Json(NmdFileSignature.Create(ws.FullPath(r.RelativePath))), 1, ResponseCode.OK);
                case Req.GetFileDelta r:
                    var signature = JsonConvert.DeserializeObject<NmdFileSignature>(Encoding.UTF8.GetString(r.Signature));
                    return new Res.GetFileDelta(id, Json(NmdFileDelta.Create(signature, ws.FullPath(r.RelativePath))), 1, ResponseCode.OK);
                case Req.GetFileDeltaUnsigned r:
                    using (var empty = new MemoryStream())
                    {
                        var none = NmdFileSignature.Create(empty, NmdFileSignature.BlockSizeFor(0));
                        return new Res.GetFileDelta(id, Json(NmdFileDelta.Create(none, ws.FullPath(r.RelativePath))), 1, ResponseCode.OK);
                    }
                case Req.AddDirectory r:
                    Directory.CreateDirectory(ws.FullPath(r.Node.RelativePath));
                    ws.Recorded(r.Node.RelativePath, NodeType.Directory, EventType.New, location);
                    return Changed(id, ws, r.Node.RelativePath, location);
                case Req.AddFile r:
                    return Upload(pClient, id, ws, r.Node, location);
                case Req.UpdateFile r:
                    return Upload(pClient, id, ws, r.Node, location);
                case Req.UpdateFileRsync r:
                    return Upload(pClient, id, ws, r.Node, location);
                case Req.UpdateFileRsyncWithDelta r:
                    if (LockedByOther(ws.Name, r.Node.RelativePath, pClient))
                        return new SyncResponseMessage(id, ResponseCode.Locked, new Dictionary<string, ResponseCode> { [r.Node.RelativePath] = ResponseCode.Locked });
                    var delta = JsonConvert.DeserializeObject<NmdFileDelta>(Encoding.UTF8.GetString(r.Delta));
                    string target = ws.FullPath(r.Node.RelativePath);
                    delta.Apply(target, target);
                    SetTimes(target, r.Node);
                    ws.Recorded(r.Node.RelativePath, NodeType.File, EventType.DataUpdated, location);
                    return Changed(id, ws, r.Node.RelativePath, location);
                case Req.UpdateNode r:
                    string path = ws.FullPath(r.Node.RelativePath);
                    if (File.Exists(path))
                    {
                        var attributes = File.GetAttributes(path);
                        File.SetAttributes(path, r.Node.ReadOnly ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly);
                        SetTimes(path, r.Node);
                    }
                    else if (!Directory.Exists(path))
                        return new SyncResponseMessage(id, ResponseCode.PathDoesntExist);
                    ws.Recorded(r.Node.RelativePath, r.Node.Type, EventType.PropertiesUpdated, location);
                    return Changed(id, ws, r.Node.RelativePath, location);
                case Req.Delete r:
                    string doomed = ws.FullPath(r.RelativePath);
                    if (LockedByOther(ws.Name, r.RelativePath, pClient))
                        return new SyncResponseMessage(id, ResponseCode.Locked, new Dictionary<string, ResponseCode> { [r.RelativePath] = ResponseCode.Locked });
                    if (Directory.Exists(doomed))
                        Directory.Delete(doomed, true);
                    else if (File.Exists(doomed))
                        File.Delete(doomed);
                    else
                        return new ResponseMessage(id, ResponseCode.OK);
                    ws.Recorded(r.RelativePath, r.NodeType, EventType.Deleted, location);
                    return Changed(id, ws, r.RelativePath, location);
            }
            Console.Error.WriteLine("Not answered: " + pRequest);
            return new SyncResponseMessage(id, ResponseCode.NotFound);
        }

        private static IResponseMessage NodeOr(ServerWorkspace ws, string pRelative, Func<JsonNodeInfo, IResponseMessage> pFound, Func<IResponseMessage> pMissing)
        {
            var node = ws.NodeInfo(pRelative);
            return (node == null ? null : pFound(node)) ?? pMissing();
        }

        private static IResponseMessage Multiple(Guid id, List<string> pPaths, Func<string, List<JsonNodeInfo>> pRead)
        {
            var nodes = new List<JsonNodeInfo>();
            var errors = new Dictionary<string, ResponseCode>();
            foreach (string p in pPaths ?? new List<string>())
            {
                var found = pRead(p);
                if (found == null)
                    errors[p] = ResponseCode.PathDoesntExist;
                else
                    nodes.AddRange(found);
            }
            return new Res.GetNodes(id, ResponseCode.OK) { Nodes = nodes, ErrorPaths = errors, GetNodesDStamp = DateTime.UtcNow };
        }

        private IResponseMessage Changed(Guid id, ServerWorkspace ws, string pRelative, string pLocation)
        {
            Announce(ws.Name, WorkspaceUpdatedType.DataUpdated, ServerWorkspace.Normalize(pRelative), pLocation);
            return new ResponseMessage(id, ResponseCode.OK);
        }

        /// <summary>
        /// Takes the file's bytes from the uploading client, chunk by chunk, before it answers.
        /// </summary>
        private IResponseMessage Upload(ISyncClient pClient, Guid id, ServerWorkspace ws, JsonNodeInfo pNode, string pLocation)
        {
            if (LockedByOther(ws.Name, pNode.RelativePath, pClient))
                return new SyncResponseMessage(id, ResponseCode.Locked, new Dictionary<string, ResponseCode> { [pNode.RelativePath] = ResponseCode.Locked });
            string target = ws.FullPath(pNode.RelativePath);
            bool existed = File.Exists(target);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // Outside the workspace folders, so the rescan doesn't take a half-written upload as a change.
            string temp = Path.Combine(Directory.CreateDirectory(Path.Combine(root, ".state")).FullName, "upload-" + id.ToString("N"));
            using (var output = File.Create(temp))
            {
                for (long start = 0; start < pNode.Size; start += ChunkSize)
                {
                    long stop = Math.Min(pNode.Size, start + ChunkSize);
                    var chunk = pClient.Send<Res.FileDataRequest>(new Req.FileDataRequest(Guid.NewGuid(), pNode.RelativePath, start, stop, start, ws.Name)).Result;
                    if (chunk.Status != ResponseCode.OK || chunk.Data == null)
                    {
                        output.Close();
                        File.Delete(temp);
                        return new SyncResponseMessage(id, chunk.Status == ResponseCode.OK ? ResponseCode.InternalServerError : chunk.Status);
                    }
                    output.Write(chunk.Data, 0, chunk.Data.Length);
                }
            }
            if (existed)
                File.Delete(target);
            File.Move(temp, target);
            SetTimes(target, pNode);
            ws.Recorded(pNode.RelativePath, NodeType.File, existed ? EventType.DataUpdated : EventType.New, pLocation);
            return Changed(id, ws, pNode.RelativePath, pLocation);
        }

        private static void SetTimes(string pFull, JsonNodeInfo pNode)
        {
            if (pNode.LastWriteTimeUtc > 0)
                File.SetLastWriteTimeUtc(pFull, ServerWorkspace.FromUnix(pNode.LastWriteTimeUtc));
        }

        private static byte[] Read(string pFull, long pStart, long pStop)
        {
            using (var stream = File.OpenRead(pFull))
            {
                long stop = Math.Min(pStop, stream.Length);
                var data = new byte[Math.Max(0, stop - pStart)];
                stream.Position = pStart;
                int read = 0;
                while (read < data.Length)
                {
                    int n = stream.Read(data, read, data.Length - read);
                    if (n == 0)
                        break;
                    read += n;
                }
                return data;
            }
        }

        private static byte[] Json(object value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
    }
}
