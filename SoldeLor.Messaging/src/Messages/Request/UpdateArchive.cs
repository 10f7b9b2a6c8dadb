using Messaging.Request;
using System;

namespace SoldeLor.Messaging.Messages.Request
{
    /// <summary>
    /// Message sent by client to request archive node update
    /// </summary>
    public class UpdateArchive : RequestMessage
    {
        /// <summary>
        /// Names the workspace whose archive node should be updated.
        /// </summary>
        public string WorkspaceName { get; set; }

        public UpdateArchive(Guid pTaskID, String pWorkspaceName)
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
