/*
 * Request carrying a workspace name and a JsonNodeInfo built from an INodeInfo under a task ID,
 * where UpdateFile takes an IFileNode instead. ToString reads Node.RelativePath, so Node must be
 * non-null.
 */
using System;
using System.Runtime.Serialization;


using Messaging.Request;


using IO;
using IO.Path;

namespace SoldeLor.Messaging.Messages.Request
{
    public class UpdateNode : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public UpdateNode(Guid pTaskID, INodeInfo pNode, String pWorkspaceName)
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
