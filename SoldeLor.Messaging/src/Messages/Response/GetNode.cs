/*
 * A response that carries one node of any INodeInfo kind, wrapped as JsonNodeInfo.
 */
using Messaging.Enum;
using Messaging.Response;
using IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetNode : SyncResponseMessage
    {
        public GetNode(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        public GetNode(Guid pID, ResponseCode pStatus, Dictionary<string, ResponseCode> pProblemPaths) : base(pID, pStatus, pProblemPaths) { }

        [JsonConstructor]
        public GetNode(Guid pID, ResponseCode pStatus, INodeInfo pNode) : base(pID, pStatus)
        {
            // A null node leaves Node null rather than throwing.
            if (pNode != null)
            {
                Node = new JsonNodeInfo(pNode);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public JsonNodeInfo Node { get; set; }
    }
}
