/*
 * Creates a sync action for a given handler, bound to a cancellation token.
 */
using System.Threading;

namespace SoldeLor.Syncing
{
    public interface ISyncHandleActionFactory
    {
        ISyncHandleAction CreateAction(ISyncHandler handler, CancellationToken token);
    }
}
