/*
 * A request for all locks in one workspace. It carries only the workspace name.
 */
using Messaging.Request;

namespace SoldeLor.Messaging.Messages.Request
{
    public class GetLocks : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public GetLocks(string pWorkspaceName)
        {
            WorkspaceName = pWorkspaceName;
        }

        public override string ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "]";
        }
    }
}
