using Connection.Workspace.Subscribe;

namespace Connection.Workspace
{
    /// <summary>
    /// A workspace served by the persistent connection, with the subscriber that subscribed it.
    /// </summary>
    public class WorkspaceConnection
    {
        public string WorkspaceName { get; private set; }

        public IWorkspaceSubscriber Subscriber { get; private set; }

        public bool Subscribed { get; set; }

        public WorkspaceConnection(string pWorkspaceName, IWorkspaceSubscriber pSubscriber)
        {
            WorkspaceName = pWorkspaceName;
            Subscriber = pSubscriber;
        }
    }
}
