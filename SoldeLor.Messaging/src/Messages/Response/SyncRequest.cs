/*
 * A response to a sync request that carries a sync ID, whether sync is allowed, and a reason. With
 * the status-only form, SyncID and Reason stay null and Allowed stays false.
 */
using Messaging.Enum;
using Messaging.Response;
using Newtonsoft.Json;

namespace SoldeLor.Messaging.Messages.Response
{
    public class SyncRequest : ResponseMessage
    {
        public SyncRequest(System.Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        [JsonConstructor]
        public SyncRequest(System.Guid pID, ResponseCode pStatus, string pSyncID, bool pSyncAllowed, string pReason) : base(pID, pStatus)
        {
            SyncID = pSyncID;
            Allowed = pSyncAllowed;
            Reason = pReason;
        }

        [System.Runtime.Serialization.DataMember]
        public bool Allowed { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Reason { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string SyncID { get; set; }
    }
}
