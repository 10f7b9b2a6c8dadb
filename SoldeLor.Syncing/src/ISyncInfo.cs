/*
 * Exposes a workspace's name, label and log group, plus a settable sync info notifier.
 */
using Logging;

namespace SoldeLor.Syncing
{
    public interface ISyncInfo
    {
        string WorkspaceName { get; }
        string WorkspaceLabel { get; }
        LogGroup Logs { get; }
        ISyncInfoHandlerNotifier SyncInfoNotifier { get; set; }
    }
}
