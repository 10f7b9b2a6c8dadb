/*
 * Carries a task ID, a workspace name and a JsonNodeInfo built from the given IFileNode, the same
 * layout as UpdateFile; UpdateFileRsyncWithDelta adds a byte array delta. ToString reads
 * Node.RelativePath, so Node must stay non-null.
 */
using Messaging.Request;
using System;
using System.Runtime.Serialization;


using IO;

using IO.Path;

namespace SoldeLor.Messaging.Messages.Request
{
    /// <summary>
    /// Initial message for rsync
    /// </summary>
    public class UpdateFileRsync : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public UpdateFileRsync(Guid pTaskID, IFileNode pNode, String pWorkspaceName)
        {
            TaskID = pTaskID;
            Node = new JsonNodeInfo(pNode);
            WorkspaceName = pWorkspaceName;
        }

        [DataMember]
        public JsonNodeInfo Node { get; set; }

        public override String ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - RelativePath: [" + Node.RelativePath + "]";
        }
    }
}
