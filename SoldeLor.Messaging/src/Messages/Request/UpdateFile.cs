/*
 * Request carrying a workspace name and, under a task ID, a JsonNodeInfo built from the given
 * IFileNode. ToString reads Node.RelativePath, so Node must not be set to null before ToString is
 * called.
 */
using Messaging.Request;
using System;
using System.Runtime.Serialization;


using IO;

using IO.Path;

namespace SoldeLor.Messaging.Messages.Request
{
    public class UpdateFile : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public UpdateFile(Guid pTaskID, IFileNode pNode, String pWorkspaceName)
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
