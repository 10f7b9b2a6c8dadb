/*
 * A response that returns the locks of a workspace. The list constructor always reports Success.
 */
using Messaging.Enum;
using Messaging.Response;
using Newtonsoft.Json;
using SoldeLor.Shared.Messaging.Messages.Objects;
using System;
using System.Collections.Generic;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetLocks : ResponseMessage
    {
        /// <summary>
        /// This form leaves Locks null.
        /// </summary>
        public GetLocks(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        [System.Runtime.Serialization.DataMember]
        public List<Lock> Locks { get; set; }

        [JsonConstructor]
        public GetLocks(Guid pID, List<Lock> pLocks) : base(pID, ResponseCode.Success)
        {
            // The caller's list is stored by reference; a null list stays null.
            Locks = pLocks;
        }
    }
}
