using System;
using Logging;
using Messaging;
using Messaging.Client;
using Messaging.Response;

namespace SoldeLor.Messaging.Messages.Action.Event
{
    /// <summary>
    /// Action for the WorkspaceUpdated event the server pushes: raises OnWorkspaceUpdated, which
    /// every open vault listens to and filters by workspace name. An event gets no reply.
    /// </summary>
    public class WorkspaceUpdated : MessageAction<SoldeLor.Messaging.Messages.Events.Event.WorkspaceUpdated>
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(WorkspaceUpdated));

        public static event EventHandler<WorkspaceUpdatedEventArgs> OnWorkspaceUpdated;

        protected override IResponseMessage Execute(ISyncClient pClient, SoldeLor.Messaging.Messages.Events.Event.WorkspaceUpdated pMessage)
        {
            log.Debug("WorkspaceUpdated [" + pMessage.UpdatedType + "] for workspace [" + pMessage.WorkspaceName + "] path [" + pMessage.Path + "] from location [" + pMessage.LocationID + "]");
            OnWorkspaceUpdated?.Invoke(pClient, new WorkspaceUpdatedEventArgs(pMessage));
            return null;
        }
    }
}
