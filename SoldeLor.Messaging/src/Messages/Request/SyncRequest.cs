/*
 * Request carrying only a workspace name; unlike most request types in this namespace, its
 * constructor leaves TaskID unset, and ToString appends the workspace name.
 */
using Messaging.Request;
using SoldeLor.Syncing;
using System;

namespace SoldeLor.Messaging.Messages.Request
{
    public class SyncRequest : RequestMessage
    {
        public String WorkspaceName { get; set; }

        public SyncRequest(String pWorkspaceName)
        {
            WorkspaceName = pWorkspaceName;
        }

        public override String ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "]";
        }
    }
}
