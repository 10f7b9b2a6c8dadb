/*
 * Request carrying a task ID and a workspace name; ToString appends the workspace name in brackets
 * to the base text.
 */
using Messaging.Request;
using System;

namespace SoldeLor.Messaging.Messages.Request
{
    public class SyncAllowed : RequestMessage
    {
        public String WorkspaceName { get; set; }

        public SyncAllowed(Guid pTaskID, String pWorkspaceName)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
        }

        public override String ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "]";
        }
    }
}
