/*
 * File action that adds nothing to the base; the factory uses it for file updates.
 */
using System.Threading;

namespace SoldeLor.Syncing
{
    public class FileSyncHandleAction : SyncHandleAction, IFileSyncHandleAction
    {
        public FileSyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
        {

        }
    }
}
