/*
 * Request for several relative paths in one workspace under a task ID; each path is normalized as
 * it enters the list, and ToString renders them after the base text.
 */
using Messaging.Request;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using IO.Path;

namespace SoldeLor.Messaging.Messages.Request
{
    public class GetNodesMultiple : RequestMessage
    {
        public string WorkspaceName { get; set; }

        readonly List<String> _relativePaths = new List<String>();

        public GetNodesMultiple(Guid pTaskID, List<String> pRelativePaths, String pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePaths = pRelativePaths;
            WorkspaceName = pWorkspaceName;
        }

        [DataMember]
        public List<String> RelativePaths
        {
            get { return _relativePaths; }
            // Assigning appends instead of replacing: each entry is normalized and added to the
            // existing readonly list, and null is skipped, so setting [a] and then [b] leaves
            // both.
            set 
            { 
                if(value != null)
                {
                    foreach (var relativePath in value)
                    {
                        _relativePaths.Add(PathHelper.NormalizeRelativePath(relativePath));
                    }
                }
            }
        }

        public override String ToString()
        {
            var relativePaths = "";
            RelativePaths.ForEach((p) =>
            {
                // Every path gets a trailing comma and space, so [a, b] prints as "a, b, ".
                relativePaths += p + ", ";
            });
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - RelativePaths: [" + relativePaths + "]";
        }
    }
}
