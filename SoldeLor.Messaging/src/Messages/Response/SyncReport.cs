/*
 * A response that reports how many seconds have passed since the last update. The value stays 0
 * when only a status is given.
 */
using Messaging.Enum;
using Messaging.Response;
using Newtonsoft.Json;

namespace SoldeLor.Messaging.Messages.Response
{
    public class SyncReport : ResponseMessage
    {
        public SyncReport(System.Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        [JsonConstructor]
        public SyncReport(System.Guid pID, ResponseCode pStatus, double pSecondsSinceLastUpdate) : base(pID, pStatus)
        {
            SecondsSinceLastUpdate = pSecondsSinceLastUpdate;
        }

        [System.Runtime.Serialization.DataMember]
        public double SecondsSinceLastUpdate { get; set; }
    }
}
