using Messaging.Request;
using System;
namespace SoldeLor.Messaging.Messages.Request
{
    /// <summary>
    /// Message sent by client to get workspace events from after specified date from client
    /// </summary>
    public class GetNewEvents : RequestMessage
    {
        public string WorkspaceName { get; set; }

        /// <summary>
        /// The task id ties this request to its reply; NewEventsDStamp is left unset here and is
        /// null until the caller assigns it.
        /// </summary>
        public GetNewEvents(Guid pTaskID, String pWorkspaceName)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
        }

        public DateTime? NewEventsDStamp { get; set; }

        /// <summary>
        /// Only the workspace name is added to the base text; the stamp is not logged.
        /// </summary>
        public override String ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "]";
        }
    }
}
