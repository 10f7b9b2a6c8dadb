/*
 * A response that says whether sync is allowed, with a reason. The status-only form leaves Allowed
 * false and Reason null.
 */
using Messaging.Enum;
using Messaging.Response;
using Newtonsoft.Json;
using System;

namespace SoldeLor.Messaging.Messages.Response
{
    public class SyncAllowed : ResponseMessage
    {
        public SyncAllowed(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        [JsonConstructor]
        public SyncAllowed(Guid pID, ResponseCode pStatus, bool pSyncAllowed, string pReason) : base(pID, pStatus)
        {
            Allowed = pSyncAllowed;
            Reason = pReason;
        }

        [System.Runtime.Serialization.DataMember]
        public bool Allowed { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Reason { get; set; }
    }
}
