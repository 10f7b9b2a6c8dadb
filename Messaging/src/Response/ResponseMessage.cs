/*
 * Built by an action, or by MessageHandler when an action fails, and sent back with Reply. The
 * receiving SyncClient completes the waiting request that has this TaskID.
 */
using System;
using Messaging.Enum;

namespace Messaging.Response
{
    /// <summary>
    /// A reply carrying the request's ID and a status.
    /// </summary>
    public class ResponseMessage : IResponseMessage
    {
        public Guid TaskID { get; set; }

        public ResponseCode Status { get; set; }

        public ResponseMessage(Guid pID, ResponseCode pStatus)
        {
            TaskID = pID;
            Status = pStatus;
        }

        public override string ToString()
        {
            return this.GetType().Name + " - TaskID: [" + this.TaskID + "] - Status: [" + this.Status + "]";
        }
    }
}
