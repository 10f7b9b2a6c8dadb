/*
 * Event arguments built from a workspace name, which the constructor passes straight to the
 * MessageEventArgs base constructor.
 */
using Messaging.Event.EventArgs;

namespace SoldeLor.Messaging.Messages.Events.EventArgs
{
    public class WorkspaceUpdatedArgs : MessageEventArgs
    {
        private string _strWorkspaceName;
        public string WorkspaceName
        {
            get { return _strWorkspaceName; }
            set { _strWorkspaceName = value; }
        }

        public WorkspaceUpdatedArgs(string pWorkspaceName) : base(pWorkspaceName) { }
    }
}
