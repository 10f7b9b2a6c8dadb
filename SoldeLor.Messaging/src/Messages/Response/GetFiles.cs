/*
 * A response that lists files. The node-list constructor wraps each file node as JsonNodeInfo, and
 * GetFileNodes rebuilds RemoteFileNode objects from those entries.
 */
using Messaging.Enum;
using Messaging.Response;
using IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetFiles : SyncResponseMessage
    {
        public GetFiles(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        public GetFiles(Guid pID, ResponseCode pStatus, Dictionary<string, ResponseCode> pProblemPaths) : base(pID, pStatus, pProblemPaths) { }

        [JsonConstructor]
        public GetFiles(Guid pTaskID, ResponseCode pStatus, List<IFileNode> pNodes) : base(pTaskID, pStatus)
        {
            // TaskID is assigned here from the same value that is passed to the base constructor.
            TaskID = pTaskID;

            // Created even for a null pNodes, so this path leaves Files empty rather than null.
            Files = new List<JsonNodeInfo>();

            if (pNodes != null)
            {
                foreach (IFileNode file in pNodes)
                {
                    // Every element must be a FileNode; any other IFileNode implementation makes
                    // the cast throw.
                    FileNode node = (FileNode)file;

                    Files.Add(new JsonNodeInfo(node));
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public List<JsonNodeInfo> Files { get; set; }

        public List<IFileNode> GetFileNodes()
        {
            List<IFileNode> nodes = new List<IFileNode>();

            // Files must be non-null here; the two other constructors do not set it.
            foreach (JsonNodeInfo nodeInfo in Files)
            {
                // A fresh RemoteRootNode is made for each file, so no root is shared.
                nodes.Add(new RemoteFileNode(new RemoteRootNode(), nodeInfo));
            }

            return nodes;
        }
    }
}
