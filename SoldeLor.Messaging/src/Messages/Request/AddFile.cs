/*
 * A request that carries one file node to be added to a workspace. The node is wrapped as
 * JsonNodeInfo so it can travel with the task ID and the workspace name.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Messaging.Enum;
using Messaging.Request;
using IO;
using Newtonsoft.Json;

namespace SoldeLor.Messaging.Messages.Request
{
    public class AddFile : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public AddFile(Guid pTaskID, IFileNode pNode, string pWorkspaceName)
        {
            TaskID = pTaskID;
            // ToString dereferences this wrapper's RelativePath, so Node must stay non-null for
            // logging to work.
            Node = new JsonNodeInfo(pNode);
            WorkspaceName = pWorkspaceName;
        }

        [System.Runtime.Serialization.DataMember]
        public JsonNodeInfo Node { get; set; }

        public override string ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - RelativePath: [" + Node.RelativePath + "]";
        }
    }
}
