/*
 * A request to delete one node in a workspace, identified by relative path and node type and tied
 * to a task ID.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using IO.Path;
using Messaging.Enum;
using Messaging.Request;
using IO;

namespace SoldeLor.Messaging.Messages.Request
{
    public class Delete : RequestMessage
    {
        private string _relativePath;
        public string WorkspaceName { get; set; }

        public Delete(Guid pTaskID, string pRelativePath, NodeType pNodeType, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            // The node type travels next to the path as its own serialized member; ToString omits
            // it.
            NodeType = pNodeType;
            WorkspaceName = pWorkspaceName;
        }

        [System.Runtime.Serialization.DataMember]
        public string RelativePath
        {
            get => _relativePath;

            // Assignments store the result of PathHelper.NormalizeRelativePath, not the raw
            // string, so the getter and serialization only see the normalized path.
            set
            {
                _relativePath = PathHelper.NormalizeRelativePath(value);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public NodeType NodeType { get; set; }

        public override string ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - RelativePath: [" + RelativePath + "]";
        }
    }
}
