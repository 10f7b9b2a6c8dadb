using System;
using Messaging.Enum;
using Newtonsoft.Json;

namespace Messaging.Request
{
    /// <summary>
    /// Base of every request. Each instance gets its own TaskID, which the reply carries back;
    /// requests built with a given task ID overwrite it.
    /// </summary>
    public abstract class RequestMessage : IRequestMessage
    {
        public Guid TaskID { get; set; } = Guid.NewGuid();

        /// <summary>
        /// The class name when MessageName lists it, otherwise Unknown. Not sent: the envelope
        /// names the type.
        /// </summary>
        [JsonIgnore]
        public virtual MessageName Name =>
            System.Enum.TryParse(this.GetType().Name, out MessageName name) ? name : MessageName.Unknown;

        public override string ToString()
        {
            return this.GetType().Name + " - TaskID: [" + this.TaskID + "]";
        }
    }
}
