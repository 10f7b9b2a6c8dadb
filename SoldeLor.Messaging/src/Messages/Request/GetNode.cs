/*
 * Request naming one node of a workspace by relative path under a task ID. The constructor assigns
 * through the RelativePath setter, and the private field is written nowhere else, so the stored
 * path is always the output of PathHelper.NormalizeRelativePath.
 */
using Messaging.Request;
using System;
using System.Runtime.Serialization;


using IO.Path;

namespace SoldeLor.Messaging.Messages.Request
{
    public class GetNode : RequestMessage
    {
        public string WorkspaceName { get; set; }

        private String _relativePath;

        public GetNode(Guid pTaskID, String pRelativePath, String pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            WorkspaceName = pWorkspaceName;
        }

        [DataMember]
        public String RelativePath
        {
            get { return _relativePath; }
            set { _relativePath = PathHelper.NormalizeRelativePath(value); }
        }

        public override String ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - RelativePath: [" + RelativePath + "]";
        }
    }
}
