/*
 * Request carrying a task ID, a workspace name and a list of relative paths, each normalized
 * through PathHelper as it is added; ToString lists the paths after the base text.
 */
using Messaging.Request;
using System;
using System.Collections.Generic;

using IO.Path;

namespace SoldeLor.Messaging.Messages.Request
{
    /// <summary>
    /// Message sent by client to reindex specified paths
    /// </summary>
    public class ReindexPaths : RequestMessage
    {
        /// <summary>
        /// Workspace name
        /// </summary>
        public string WorkspaceName { get; set; }

        readonly List<String> _relativePaths = new List<String>();

        /// <summary>
        /// Roots of paths to reindex
        /// </summary>
        public List<String> RelativePaths 
        {
            get { return _relativePaths; }
            // The setter appends instead of replacing: earlier entries stay in the readonly list,
            // null input is skipped, and each new item is normalized before it is added.
            set 
            { 
                if(value != null)
                {
                    foreach(var relativePath in value)
                    {
                        _relativePaths.Add(PathHelper.NormalizeRelativePath(relativePath));
                    }
                }
            }
        }

        public ReindexPaths(Guid pTaskID, String pWorkspaceName, List<String> relativePaths)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
            // Going through the setter is what normalizes the caller's paths; the caller's own
            // list object is read, not kept.
            RelativePaths = relativePaths;
        }

        public override String ToString()
        {
            var relativePaths = "";
            RelativePaths.ForEach((p) =>
            {
                // Each path is followed by ", ", so [a, b] prints as "a, b, ".
                relativePaths += p + ", ";
            });
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - RelativePaths: [" + relativePaths + "]";
        }
    }
}
