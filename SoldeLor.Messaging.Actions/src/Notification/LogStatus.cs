using Logging;
using Messaging;
using Messaging.Client;
using Messaging.Response;

namespace SoldeLor.Messaging.Messages.Action.Notification
{
    /// <summary>
    /// Action for the LogStatus notification: writes this connection's status to the log. A
    /// notification gets no reply.
    /// </summary>
    public class LogStatus : MessageAction<SoldeLor.Messaging.Messages.Notification.LogStatus>
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(LogStatus));

        protected override IResponseMessage Execute(ISyncClient pClient, SoldeLor.Messaging.Messages.Notification.LogStatus pMessage)
        {
            log.Info("Status of connection " + pClient.ID + ": " + (pClient.IsConnected ? "connected" : "disconnected")
                + (pClient.ClientInfo != null ? " - " + pClient.ClientInfo : ""));
            return null;
        }
    }
}
