/*
 * Request naming a workspace and a single relative path under a task ID. Both the constructor and
 * any later assignment go through the RelativePath setter, so the stored path is always normalized
 * by PathHelper.NormalizeRelativePath; ToString appends the workspace name and the path.
 */
using Messaging.Request;
using System;
using System.Runtime.Serialization;

using IO.Path;

namespace SoldeLor.Messaging.Messages.Request
{
    public class GetNodes : RequestMessage
    {
        public string WorkspaceName { get; set; }

        private String _relativePath;

        public GetNodes(Guid pTaskID, String pRelativePath, String pWorkspaceName)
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
