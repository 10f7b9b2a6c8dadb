/*
 * A request for the lock on one path in a workspace. It sets no task ID.
 */
using Messaging.Request;

namespace SoldeLor.Messaging.Messages.Request
{
    public class GetLock : RequestMessage
    {
        public string WorkspaceName { get; set; }
        public string Path { get; set; }

        public GetLock(string pWorkspaceName, string pPath)
        {
            WorkspaceName = pWorkspaceName;
            // The path is stored as given, with no normalization step.
            Path = pPath;
        }

        public override string ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - Path: [" + Path + "]";
        }
    }
}
