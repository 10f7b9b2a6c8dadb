/*
 * A request for the node of one directory in a workspace, addressed by relative path and tied to a
 * task ID.
 */
using IO.Path;
using Messaging.Enum;
using Messaging.Request;
using System;

namespace SoldeLor.Messaging.Messages.Request
{
    public class GetDirectoryNode : RequestMessage
    {
        private string _relativePath;

        public string WorkspaceName { get; set; }

        public GetDirectoryNode(Guid pTaskID, string pRelativePath, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            WorkspaceName = pWorkspaceName;
        }

        [System.Runtime.Serialization.DataMember]
        public string RelativePath
        {
            get => _relativePath;

            // The value is routed through PathHelper.NormalizeRelativePath before it is stored, so
            // the constructor argument and later assignments all end up in normalized form.
            set
            {
                _relativePath = PathHelper.NormalizeRelativePath(value);
            }
        }

        public override string ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - RelativePath: [" + RelativePath + "]";
        }
    }
}
