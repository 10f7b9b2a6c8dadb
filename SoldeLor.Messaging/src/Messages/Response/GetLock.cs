/*
 * A response that returns one lock. The constructor that takes a lock always reports Success.
 */
using Messaging.Enum;
using Messaging.Response;
using Newtonsoft.Json;
using SoldeLor.Shared.Messaging.Messages.Objects;
using System;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetLock : ResponseMessage
    {
        /// <summary>
        /// Here Lock stays null and only the given status is sent.
        /// </summary>
        public GetLock(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        [System.Runtime.Serialization.DataMember]
        public Lock Lock { get; set; }

        [JsonConstructor]
        public GetLock(Guid pID, Lock pLock) : base(pID, ResponseCode.Success) 
        {
            Lock = pLock;
        }
    }
}
