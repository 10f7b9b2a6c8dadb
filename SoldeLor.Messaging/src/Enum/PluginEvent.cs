/*
 * Enumerates three plugin event values: initialize, beforeSend and afterSend.
 */
namespace SoldeLor.Messaging.Enum
{
    public enum PluginEvent
    {
        initialize,
        beforeSend,
        afterSend
    }
}
