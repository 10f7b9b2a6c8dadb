/*
 * Wraps each workspace operation of the sync server as one typed request through Send, which
 * checks the connection and the cancellation token, waits for the reply, unwraps task faults and
 * turns missing, failed or mistyped replies into SyncExceptions. Replies that carry node infos
 * become remote file or directory nodes whose paths come from the local replica's path factory, so
 * remote and local paths for one relative path are built the same way. Requests that carry file
 * data, signatures or deltas get a longer timeout. Signatures and deltas travel as UTF-8 JSON
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using IO;
using IO.Path;
using Logging;
using MelneVel.DornevioFile;
using Messaging;
using Messaging.Client;
using Messaging.Enum;
using Messaging.Request;
using Messaging.Response;
using Newtonsoft.Json;
using SoldeLor.Replica;
using Req = SoldeLor.Messaging.Messages.Request;
using Res = SoldeLor.Messaging.Messages.Response;

namespace SoldeLor.Client.Replica
{
    using Event = SoldeLor.DB.Models.Event;

    /// <summary>
    /// The workspace on the sync server. Every call is one request over the persistent
    /// connection; a reply with another status than OK is thrown as a SyncException with that
    /// code and the problem paths of the reply. The server takes the data of an uploaded file
    /// from the local replica with FileDataRequests while it handles AddFile or UpdateFile.
    /// </summary>
    public class ClientRemoteReplica : IClientRemoteReplica
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(ClientRemoteReplica));

        /// <summary>
        /// Timeout in seconds for requests that carry or return file data, signatures or deltas;
        /// the other requests pass 0 and so use the client's default.
        /// </summary>
        private const double DataTimeoutInSeconds = 600;

        private readonly ISyncClient client;
        private readonly IClientLocalReplica localReplica;
        /// <summary>
        /// One root object shared by every remote node that ToNode builds for this instance.
        /// </summary>
        private readonly IRootNode root = new RemoteRootNode();

        public ClientRemoteReplica(ISyncClient pClient, IClientLocalReplica pLocalReplica, string pWorkspaceName)
        {
            client = pClient;
            localReplica = pLocalReplica;
            WorkspaceName = pWorkspaceName;
        }

        public string WorkspaceName { get; }
        /// <summary>
        /// Send checks this before every request, so once the token is cancelled each later call
        /// throws OperationCanceledException before anything is sent.
        /// </summary>
        public CancellationToken SyncCancellationToken { get; set; }
        public IPathFactory PathFactory => localReplica.PathFactory;

        /// <summary>
        /// Sends one request and blocks until the reply arrives; a timeout of 0 or less uses the
        /// client's default. Asking for IResponseMessage accepts any OK reply. Example: a reply
        /// with status NotFound throws a SyncException with code NotFound, plus the reply's problem
        /// paths when the reply is a SyncResponseMessage.
        /// </summary>
        private T Send<T>(IRequestMessage request, double timeout = 0) where T : class, IResponseMessage
        {
            if (client == null)
                throw new SyncException("No connection to the sync server for " + WorkspaceName, ResponseCode.PartyIsUnavailable);
            SyncCancellationToken.ThrowIfCancellationRequested();
            IResponseMessage response;
            try
            {
                // Result blocks the calling thread, and a faulted send surfaces as an
                // AggregateException.
                response = timeout > 0 ? client.Send(request, timeout).Result : client.Send(request).Result;
            }
            catch (AggregateException e) when (e.InnerException != null)
            {
                // Callers get the inner SyncException or other error itself, not the wrapper.
                throw e.InnerException;
            }
            if (response == null)
                throw new SyncException(request.GetType().Name + " got no reply", ResponseCode.PartyIsUnavailable);
            if (response.Status != ResponseCode.OK)
                throw new SyncException(request.GetType().Name + " failed: " + response.Status, response.Status, (response as SyncResponseMessage)?.ProblemPaths);
            // An OK reply of the wrong type is reported with code InternalServerError.
            return response as T ?? throw new SyncException(request.GetType().Name + " got " + response.GetType().Name, ResponseCode.InternalServerError);
        }

        private IPath ToPath(JsonNodeInfo info) => PathFactory.CreateFromRelativePath(info.RelativePath);

        private INodeInfo ToNode(JsonNodeInfo info)
        {
            // Any type other than Directory becomes a file node.
            INodeInfo node = info.Type == NodeType.Directory ? (INodeInfo)new RemoteDirectoryNode(root, info) : new RemoteFileNode(root, info);
            node.Path = ToPath(info);
            return node;
        }

        public Tuple<bool, string> SyncRequest()
        {
            var response = Send<Res.SyncRequest>(new Req.SyncRequest(WorkspaceName));
            // The string is the sync ID when the sync is allowed; otherwise it is the server's
            // reason, or empty when none is given.
            return new Tuple<bool, string>(response.Allowed, response.Allowed ? response.SyncID : response.Reason ?? "");
        }

        public Tuple<bool, string> FullSyncRequired()
        {
            var response = Send<Res.FullSyncRequired>(new Req.FullSyncRequired(Guid.NewGuid(), WorkspaceName));
            return new Tuple<bool, string>(response.Required, response.Reason ?? "");
        }

        /// <summary>
        /// A reply without events gives an empty list, never null.
        /// </summary>
        public List<Event> GetNewEvents() => Send<Res.GetNewEvents>(new Req.GetNewEvents(Guid.NewGuid(), WorkspaceName)).Events ?? new List<Event>();

        public void SetGetEventsConfirmation() => Send<IResponseMessage>(new Req.SetGetEventsConfirmation(Guid.NewGuid()));

        /// <summary>
        /// Sends one GetNodes request per path, in order, and joins the child nodes. A failing path
        /// throws, and the nodes gathered so far are lost. An empty list sends nothing and returns
        /// an empty list.
        /// </summary>
        public List<INodeInfo> GetChildNodes(List<IPath> pPaths)
        {
            var result = new List<INodeInfo>();
            foreach (var path in pPaths)
            {
                var response = Send<Res.GetNodes>(new Req.GetNodes(Guid.NewGuid(), path.Relative, WorkspaceName));
                result.AddRange((response.GetNodeInfos() ?? new List<JsonNodeInfo>()).Select(ToNode));
            }
            return result;
        }

        /// <summary>
        /// Unlike GetChildNodes, this asks for all paths in one GetNodeMultiple request. Paths the
        /// server could not resolve come back in pErrors, keyed by new IPath objects built from the
        /// returned relative strings.
        /// </summary>
        public void GetNodes(List<IPath> pPaths, out List<INodeInfo> pNodes, out Dictionary<IPath, ResponseCode> pErrors)
        {
            var response = Send<Res.GetNodes>(new Req.GetNodeMultiple(Guid.NewGuid(), pPaths.Select(p => p.Relative).ToList(), WorkspaceName));
            pNodes = (response.GetNodeInfos() ?? new List<JsonNodeInfo>()).Select(ToNode).ToList();
            pErrors = new Dictionary<IPath, ResponseCode>();
            foreach (var error in response.ErrorPaths ?? new Dictionary<string, ResponseCode>())
                pErrors[PathFactory.CreateFromRelativePath(error.Key)] = error.Value;
        }

        /// <summary>
        /// The four codes a missing node can come back with; the Try methods treat all of them as a
        /// plain miss.
        /// </summary>
        private static bool IsNotFound(SyncException e) =>
            e.Code == ResponseCode.NotFound || e.Code == ResponseCode.FILE_NOT_FOUND || e.Code == ResponseCode.PathDoesntExist || e.Code == ResponseCode.DirectoryNotFound;

        /// <summary>
        /// Returns false when the server reports the path missing and also when it returns a node
        /// that is not a file; any other failure still throws.
        /// </summary>
        public bool TryGetFileNode(IPath pPath, out IFileNode pNode)
        {
            pNode = null;
            try
            {
                var response = Send<Res.GetFileNode>(new Req.GetFileNode(Guid.NewGuid(), pPath.Relative, WorkspaceName));
                if (response.Node != null && response.Node.Type == NodeType.File)
                    pNode = (IFileNode)ToNode(response.Node);
            }
            catch (SyncException e) when (IsNotFound(e)) { }
            return pNode != null;
        }

        /// <summary>
        /// Follows the same rule as TryGetFileNode, but for directories.
        /// </summary>
        public bool TryGetDirectoryNode(IPath pPath, out IDirectoryNode pNode)
        {
            pNode = null;
            try
            {
                var response = Send<Res.GetDirectoryNode>(new Req.GetDirectoryNode(Guid.NewGuid(), pPath.Relative, WorkspaceName));
                if (response.Node != null && response.Node.Type == NodeType.Directory)
                    pNode = (IDirectoryNode)ToNode(response.Node);
            }
            catch (SyncException e) when (IsNotFound(e)) { }
            return pNode != null;
        }

        public IFileNode CalculateFileHash(IPath pPath)
        {
            var response = Send<Res.CalculateFileHash>(new Req.CalculateFileHash(Guid.NewGuid(), pPath.Relative, WorkspaceName));
            // Gives null when the reply has no node. A directory node in the reply would fail the
            // cast.
            return response.Node == null ? null : (IFileNode)ToNode(response.Node);
        }

        public void UpdateNode(INodeInfo pNode) => Send<IResponseMessage>(new Req.UpdateNode(Guid.NewGuid(), pNode, WorkspaceName));

        public void ReindexPath(IPath pPath) => Send<IResponseMessage>(new Req.ReindexPath(Guid.NewGuid(), pPath.Relative, WorkspaceName));

        public void Delete(IPath pPath, NodeType pNodeType)
        {
            log.Info($"Deleting remote {pNodeType} {pPath.Relative} of {WorkspaceName}");
            Send<IResponseMessage>(new Req.Delete(Guid.NewGuid(), pPath.Relative, pNodeType, WorkspaceName));
        }

        public void AddDirectory(IDirectoryNode pNode) => Send<IResponseMessage>(new Req.AddDirectory(Guid.NewGuid(), pNode, WorkspaceName));

        /// <summary>
        /// ToFileNode turns the node into a FileNode before it goes into the message. The long
        /// timeout covers the time the server spends pulling the file data while it handles the
        /// request.
        /// </summary>
        public void AddFile(IFileNode pNode, ILocalReplica pLocal) => Send<IResponseMessage>(new Req.AddFile(Guid.NewGuid(), ToFileNode(pNode), WorkspaceName), DataTimeoutInSeconds);

        public void UpdateFile(IFileNode pNode, ILocalReplica pLocal) => Send<IResponseMessage>(new Req.UpdateFile(Guid.NewGuid(), ToFileNode(pNode), WorkspaceName), DataTimeoutInSeconds);

        /// <summary>
        /// Uses the delta cached under the node's relative path, so a delta must already be in
        /// NmdFileDeltaCache. Otherwise it throws InvalidOperationException without contacting the
        /// server.
        /// </summary>
        public void UpdateFileRsync(IFileNode pNode, ILocalReplica pLocal)
        {
            var delta = NmdFileDeltaCache.Instance.GetFromCache(pNode.Path.Relative)
                ?? throw new InvalidOperationException("No delta cached for " + pNode.Path.Relative);
            UpdateFileRsync(pNode, pLocal, delta);
        }

        /// <summary>
        /// The delta goes inside the request as UTF-8 JSON bytes made by ToBytes.
        /// </summary>
        public void UpdateFileRsync(IFileNode pNode, ILocalReplica pLocal, NmdFileDelta pDelta) =>
            Send<IResponseMessage>(new Req.UpdateFileRsyncWithDelta(Guid.NewGuid(), ToFileNode(pNode), ToBytes(pDelta), WorkspaceName), DataTimeoutInSeconds);

        public NmdFileSignature GetFileSignature(IPath pPath)
        {
            // Passes 0 and 0 as the two numeric arguments and no workspace name. A null signature
            // in the reply gives null.
            var response = Send<Res.GetFileSignature>(new Req.GetFileSignature(Guid.NewGuid(), pPath.Relative, 0, 0), DataTimeoutInSeconds);
            return FromBytes<NmdFileSignature>(response.Signature);
        }

        /// <summary>
        /// Needs a signature cached under the same relative path in NmdFileSignatureCache;
        /// otherwise it throws InvalidOperationException before any request is sent.
        /// </summary>
        public NmdFileDelta GetFileDelta(string pRelativePath)
        {
            var signature = NmdFileSignatureCache.Instance.GetFromCache(pRelativePath)
                ?? throw new InvalidOperationException("No signature cached for " + pRelativePath);
            return GetFileDelta(PathFactory.CreateFromRelativePath(pRelativePath), signature);
        }

        public NmdFileDelta GetFileDelta(IPath pPath, NmdFileSignature pSignature)
        {
            var response = Send<Res.GetFileDelta>(new Req.GetFileDelta(Guid.NewGuid(), pPath.Relative, ToBytes(pSignature), 0, 0), DataTimeoutInSeconds);
            return FromBytes<NmdFileDelta>(response.Delta);
        }

        /// <summary>
        /// Asks for the bytes of a file from pStartByte to pStopByte, passing pStartByte twice: as
        /// the start and as the fifth argument. A reply with no data gives an empty array.
        /// </summary>
        public byte[] GetFileData(string pRelativePath, long pStartByte, long pStopByte)
        {
            var response = Send<Res.FileDataRequest>(new Req.FileDataRequest(Guid.NewGuid(), pRelativePath, pStartByte, pStopByte, pStartByte, WorkspaceName), DataTimeoutInSeconds);
            return response.Data ?? new byte[0];
        }

        /// <summary>
        /// Messages carry FileNode; other file node types are copied into one.
        /// </summary>
        private static IFileNode ToFileNode(IFileNode node) => node is FileNode ? node : new FileNode(node.Root, node.Path)
        {
            Hidden = node.Hidden,
            ReadOnly = node.ReadOnly,
            Hash = node.Hash,
            Size = node.Size,
            CreationTimeUtc = node.CreationTimeUtc,
            LastWriteTimeUtc = node.LastWriteTimeUtc
        };

        /// <summary>
        /// Pairs with FromBytes: JSON text encoded as UTF-8 on the way out and decoded the same way
        /// on the way in.
        /// </summary>
        private static byte[] ToBytes(object value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

        /// <summary>
        /// Null data gives default(T) without calling the JSON parser.
        /// </summary>
        private static T FromBytes<T>(byte[] data) => data == null ? default(T) : JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));

        /// <summary>
        /// Releases nothing; the client connection passed in is not closed here.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString() => "Remote replica [" + WorkspaceName + "]";
    }
}
