/*
 * A response to a file hash request that carries the file's node, wrapped as JsonNodeInfo. It can
 * also carry just a status, or a status with a map of problem paths.
 */
using Messaging.Enum;
using Messaging.Response;
using IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SoldeLor.Messaging.Messages.Response
{
    public class CalculateFileHash : SyncResponseMessage
    {
        public CalculateFileHash(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        public CalculateFileHash(Guid pID, ResponseCode pStatus, Dictionary<string, ResponseCode> pProblemPaths) : base(pID, pStatus, pProblemPaths) { }

        /// <summary>
        /// Newtonsoft.Json uses this constructor when it deserializes the response.
        /// </summary>
        [JsonConstructor]
        public CalculateFileHash(Guid pID, ResponseCode pStatus, IFileNode pNode) : base(pID, pStatus)
        {
            // A null node leaves Node null instead of throwing, so a status can be sent back
            // without a node.
            if (pNode != null)
            {
                Node = new JsonNodeInfo(pNode);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public JsonNodeInfo Node { get; set; }
    }
}
