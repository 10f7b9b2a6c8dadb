/*
 * Unsubscribe counterpart of the Subscribe WorkspaceUpdated message, with the same workspace name
 * and path fields, both set by the constructor.
 */
using Messaging.UnSubscribe;

namespace SoldeLor.Messaging.Messages.Events.UnSubscribe
{
    public class WorkspaceUpdated : UnSubscribeMessage
    {
        public string WorkspaceName { get; set; }

        public string Path { get; set; }

        public WorkspaceUpdated(string pWorkspaceName, string pPath)
        {
            WorkspaceName = pWorkspaceName;
            Path = pPath;
        }
    }
}
