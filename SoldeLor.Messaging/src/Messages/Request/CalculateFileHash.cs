/*
 * A request to compute the hash of one file in a workspace, identified by a relative path and tied
 * to a task ID.
 */
using IO.Path;
using Messaging.Enum;
using Messaging.Request;
using System;

namespace SoldeLor.Messaging.Messages.Request
{
    public class CalculateFileHash : RequestMessage
    {
        private string _relativePath;

        public string WorkspaceName { get; set; }

        public CalculateFileHash(Guid pTaskID, string pRelativePath, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            WorkspaceName = pWorkspaceName;
        }

        [System.Runtime.Serialization.DataMember]
        public string RelativePath
        {
            get => _relativePath;

            // Every assignment, including the one in the constructor, passes through
            // PathHelper.NormalizeRelativePath, so the field only ever holds what that call
            // returns. ToString and serialization therefore see the normalized form.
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
