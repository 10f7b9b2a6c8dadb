using System;
using System.Threading.Tasks;
using Logging;
using Messaging.Client;
using Messaging.Enum;
using Messaging.Request;
using Messaging.Response;

namespace Messaging
{
    /// <summary>
    /// Hands a message the other side sent to its action (see MessageProvider) and sends the
    /// action's reply back. Runs on the thread pool, so an action may itself wait for replies.
    /// </summary>
    public static class MessageHandler
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(MessageHandler));

        public static Task Handle(ISyncClient pClient, IRequestMessage pMessage)
        {
            return Task.Run(() =>
            {
                IMessageAction action = MessageProvider.GetAction(pMessage.GetType());
                if (action == null)
                {
                    log.Warn("No action for " + pMessage + " from " + pClient);
                    return;
                }

                IResponseMessage response;
                try
                {
                    response = action.Execute(pClient, pMessage);
                }
                catch (Exception ex)
                {
                    log.Error("Action for " + pMessage + " from " + pClient + " failed", ex);
                    // A request that waits for a reply gets a failure instead of timing out.
                    response = pMessage is Event.EventMessage || pMessage is Notification.NotificationMessage
                        ? null
                        : new ResponseMessage(pMessage.TaskID, ResponseCode.InternalServerError);
                }

                if (response != null && pClient.IsConnected)
                {
                    pClient.Reply(response);
                }
            });
        }
    }
}
