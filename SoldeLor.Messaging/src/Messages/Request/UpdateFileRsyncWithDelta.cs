using Messaging.Request;
using System;
using System.Runtime.Serialization;


using IO;

using IO.Path;

namespace SoldeLor.Messaging.Messages.Request
{
    /// <summary>
    /// Rsync message for client to send delta data of a file
    /// </summary>
    public class UpdateFileRsyncWithDelta : RequestMessage
    {
        public string WorkspaceName { get; set; }

        /// <summary>
        /// Use pNode node information for requested path file
        /// </summary>
        public UpdateFileRsyncWithDelta(Guid pTaskID, IFileNode pNode, byte[] delta, String pWorkspaceName)
        {
            // The delta bytes are stored as given with no size check; null or empty is accepted.
            TaskID = pTaskID;
            // The node information describes the target file that the delta applies to.
            Node = new JsonNodeInfo(pNode);
            WorkspaceName = pWorkspaceName;
            Delta = delta;
        }

        [DataMember]
        public JsonNodeInfo Node { get; set; }

        [DataMember]
        public byte[] Delta { get; set; }

        public override String ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - RelativePath: [" + Node.RelativePath + "]";
        }
    }
}
