/*
 * A response that carries the node of one file as JsonNodeInfo, or just a status or problem paths.
 */
using Messaging.Enum;
using Messaging.Response;
using IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetFileNode : SyncResponseMessage
    {
        public GetFileNode(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        public GetFileNode(Guid pID, ResponseCode pStatus, Dictionary<string, ResponseCode> pProblemPaths) : base(pID, pStatus, pProblemPaths) { }

        [JsonConstructor]
        public GetFileNode(Guid pTaskID, ResponseCode pStatus, IFileNode pNode) : base(pTaskID, pStatus)
        {
            // TaskID is assigned here from the same value that is passed to the base constructor.
            TaskID = pTaskID;

            // A null node leaves Node null, so a status can be sent without a node.
            if (pNode != null)
            {
                Node = new JsonNodeInfo(pNode);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public JsonNodeInfo Node { get; set; }
    }
}
