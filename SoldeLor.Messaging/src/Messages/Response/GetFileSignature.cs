/*
 * A response that carries one part of a file signature and the total number of parts. The status
 * comes last in its constructor.
 */
using Messaging.Enum;
using Messaging.Response;
using IO;
using Newtonsoft.Json;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetFileSignature : SyncResponseMessage
    {
        public GetFileSignature(System.Guid pID, byte[] signature, int totalParts, ResponseCode pStatus) : base(pID, pStatus) 
        {
            // The array is stored by reference.
            Signature = signature;
            TotalParts = totalParts;
        }

        [System.Runtime.Serialization.DataMember]
        public byte[] Signature { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int TotalParts { get; set; }
    }
}
