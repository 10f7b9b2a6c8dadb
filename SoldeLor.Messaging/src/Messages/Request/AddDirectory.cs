/*
 * A request that carries one directory node to be added to a workspace. The node is wrapped as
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
    public class AddDirectory : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public AddDirectory(Guid pTaskID, IDirectoryNode pNode, string pWorkspaceName)
        {
            TaskID = pTaskID;
            // The node is wrapped at once, and later reads go through Node. ToString dereferences
            // Node.RelativePath, so ToString throws if Node is later set to null.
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
