/*
 * Notification message that adds no fields to NotificationMessage.
 */
using Messaging.Notification;

namespace SoldeLor.Messaging.Messages.Notification
{
    public class LogStatus : NotificationMessage
    {
        public LogStatus()
        {

        }
    }
}
