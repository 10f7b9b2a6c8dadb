/*
 * A response that says whether a full sync is required and why.
 */
using Messaging.Enum;
using Messaging.Response;
using Newtonsoft.Json;
using System;

namespace SoldeLor.Messaging.Messages.Response
{
    public class FullSyncRequired : ResponseMessage
    {
        /// <summary>
        /// The status-only form leaves Required false and Reason null.
        /// </summary>
        public FullSyncRequired(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        [JsonConstructor]
        public FullSyncRequired(Guid pID, ResponseCode pStatus, bool pFullSyncRequired, string pReason) : base(pID, pStatus)
        {
            Required = pFullSyncRequired;
            Reason = pReason;
        }

        [System.Runtime.Serialization.DataMember]
        public bool Required { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Reason { get; set; }
    }
}
