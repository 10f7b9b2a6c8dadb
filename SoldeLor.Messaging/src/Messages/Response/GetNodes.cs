/*
 * A response that carries a batch of nodes as JsonNodeInfo, a per-path map of error codes, and an
 * optional timestamp. GetNodeInfos hands back the node list.
 */
using System;
using Messaging.Enum;
using Messaging.Response;
using IO;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetNodes : SyncResponseMessage
    {
        public GetNodes(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        public GetNodes(Guid pID, ResponseCode pStatus, Dictionary<string, ResponseCode> pProblemPaths) : base(pID, pStatus, pProblemPaths) { }

        [JsonConstructor]
        public GetNodes(Guid pID, ResponseCode pStatus, List<INodeInfo> pNodes, Dictionary<string, ResponseCode> pErrorPaths) : base(pID, pStatus)
        {
            // Always created on this path, so a null pNodes gives an empty list.
            Nodes = new List<JsonNodeInfo>();

            if (pNodes != null)
            {
                foreach (INodeInfo nodeInfo in pNodes)
                {
                    Nodes.Add(new JsonNodeInfo(nodeInfo));
                }
            }

            // The map is stored as passed, so it may be null.
            ErrorPaths = pErrorPaths;
        }

        [System.Runtime.Serialization.DataMember]
        public List<JsonNodeInfo> Nodes { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<string, ResponseCode> ErrorPaths { get; set; }

        /// <summary>
        /// Not required in the JSON and not set by any constructor, so it stays default(DateTime)
        /// unless assigned.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public DateTime GetNodesDStamp { get; set; }

        public List<JsonNodeInfo> GetNodeInfos()
        {
            // This returns the same list instance, not a copy, so changes by the caller affect
            // Nodes.
            return Nodes;
        }
    }
}
