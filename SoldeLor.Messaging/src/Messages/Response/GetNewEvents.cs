/*
 * A response that carries new events and a timestamp for them.
 */
using Messaging.Enum;
using Messaging.Response;
using Newtonsoft.Json;
using SoldeLor.DB.Models;
using System;
using System.Collections.Generic;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetNewEvents : ResponseMessage
    {
        public GetNewEvents(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        [JsonConstructor]
        public GetNewEvents(Guid pID, ResponseCode pStatus, List<Event> pEvents) : base(pID, pStatus)
        {
            Events = pEvents;
        }

        [System.Runtime.Serialization.DataMember]
        public List<Event> Events { get; set; }

        /// <summary>
        /// Not required in the JSON; when it is absent, the value remains default(DateTime). The
        /// constructor never sets it.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public DateTime NewEventsDStamp { get; set; }
    }
}
