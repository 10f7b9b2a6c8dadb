/*
 * A response that says whether a node exists. It may instead carry a status or problem paths.
 */
using Messaging.Enum;
using Messaging.Response;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace SoldeLor.Messaging.Messages.Response
{
    public class NodeExists : SyncResponseMessage
    {
        /// <summary>
        /// Exist stays false here, which the receiver cannot tell apart from a real "does not
        /// exist".
        /// </summary>
        public NodeExists(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        public NodeExists(Guid pID, ResponseCode pStatus, Dictionary<string, ResponseCode> pProblemPaths) : base(pID, pStatus, pProblemPaths) { }

        [JsonConstructor]
        public NodeExists(Guid pID, ResponseCode pStatus, bool pExist) : base(pID, pStatus)
        {
            Exist = pExist;
        }

        [System.Runtime.Serialization.DataMember]
        public bool Exist { get; set; }
    }
}
