/*
 * A response that returns a block of file bytes, or only a status or problem paths when there is
 * no data.
 */
using Messaging.Enum;
using Messaging.Response;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SoldeLor.Messaging.Messages.Response
{
    public class FileDataRequest : SyncResponseMessage
    {
        public FileDataRequest(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        public FileDataRequest(Guid pID, ResponseCode pStatus, Dictionary<string, ResponseCode> pProblemPaths) : base(pID, pStatus, pProblemPaths) { }

        [JsonConstructor]
        public FileDataRequest(Guid pID, ResponseCode pStatus, byte[] pData) : base(pID, pStatus)
        {
            // The array is kept by reference, not copied.
            Data = pData;
        }

        [System.Runtime.Serialization.DataMember]
        public byte[] Data { get; set; }
    }
}
