/*
 * Request naming a workspace and one relative path under a task ID. RelativePath is normalized by
 * PathHelper.NormalizeRelativePath on every assignment, the constructor's included, and ToString
 * appends both the workspace name and the path to the base text.
 */
using Messaging.Request;
using System;
using System.Runtime.Serialization;

using IO.Path;

namespace SoldeLor.Messaging.Messages.Request
{
    public class NodeExists : RequestMessage
    {
        public string WorkspaceName { get; set; }

        String _relativePath;

        public NodeExists(Guid pTaskID, String pRelativePath, String pWorkspaceName)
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
