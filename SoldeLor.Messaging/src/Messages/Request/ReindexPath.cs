using Messaging.Request;
using System;

namespace SoldeLor.Messaging.Messages.Request
{
    /// <summary>
    /// Message sent by client to reindex a specified path
    /// </summary>
    public class ReindexPath : RequestMessage
    {
        /// <summary>
        /// Workspace name
        /// </summary>
        public string WorkspaceName { get; set; }

        /// <summary>
        /// Path to reindex
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// The parameter order is task id, path, then workspace, which differs from ReindexPaths.
        /// </summary>
        public ReindexPath(Guid pTaskID, String relativePath, String pWorkspaceName)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
            // Unlike the other path requests, this path is stored as given and is not normalised.
            RelativePath = relativePath;
        }

        public override String ToString()
        {
            return base.ToString() + " - RelativePath: [" + RelativePath + "]  - WorkspaceName: [" + WorkspaceName + "]";
        }
    }
}
