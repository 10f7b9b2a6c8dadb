/*
 * A request reporting that a workspace needs a full sync for a given task. It can also carry a
 * timestamp for new events.
 */
using System;
using System.Security.Permissions;
using Messaging.Enum;
using Messaging.Request;

namespace SoldeLor.Messaging.Messages.Request
{
    public class FullSyncRequired : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public FullSyncRequired(Guid pTaskID, string pWorkspaceName)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns it.
        /// </summary>
        public DateTime? NewEventsDStamp { get; set; }

        public override string ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "]";
        }
    }
}
