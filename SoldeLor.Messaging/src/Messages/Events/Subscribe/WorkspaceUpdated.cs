/*
 * Subscribe message for workspace updates, holding a workspace name and a path that the
 * constructor sets and that stay publicly settable.
 */
using Messaging.Subscribe;

namespace SoldeLor.Messaging.Messages.Events.Subscribe
{
    public class WorkspaceUpdated : SubscribeMessage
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
