/*
 * A response that carries one part of a file delta and the total number of parts.
 */
using Messaging.Enum;
using Messaging.Response;
using IO;
using Newtonsoft.Json;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetFileDelta : SyncResponseMessage
    {
        /// <summary>
        /// Unlike most responses here, the status comes last in the parameter list.
        /// </summary>
        public GetFileDelta(System.Guid pID, byte[] delta, int totalParts, ResponseCode pStatus) : base(pID, pStatus)
        {
            Delta = delta;
            TotalParts = totalParts;
        }

        [System.Runtime.Serialization.DataMember]
        public byte[] Delta { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int TotalParts { get; set; }
    }
}
