/*
 * Event message for a workspace change, holding the workspace name, path, location ID and a
 * WorkspaceUpdatedType; the forwarded flag goes to the EventMessage base.
 */
using Messaging.Event;
using SoldeLor.Messaging.Enum;

namespace SoldeLor.Messaging.Messages.Events.Event
{
    public class WorkspaceUpdated : EventMessage
    {
        public string WorkspaceName { get; set; }

        public string Path { get; set; }

        public string LocationID { get; set; }

        public WorkspaceUpdatedType UpdatedType { get; set; }

        /// <summary>
        /// The parameter order is name, update type, path, location ID, which is not the order the
        /// properties are declared in.
        /// </summary>
        public WorkspaceUpdated(string pWorkspaceName, WorkspaceUpdatedType pUpdateType, string pPath, string pLocationID, bool pForwarded)
            : base(pForwarded)
        {
            WorkspaceName = pWorkspaceName;
            Path = pPath;
            LocationID = pLocationID;
            UpdatedType = pUpdateType;
        }
    }
}
