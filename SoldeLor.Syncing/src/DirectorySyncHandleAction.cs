/*
 * Directory action that adds nothing to the base; the factory uses it for data and property
 * updates.
 */
using System.Threading;

namespace SoldeLor.Syncing
{
    public class DirectorySyncHandleAction : SyncHandleAction, IDirectorySyncHandleAction
    {
        public DirectorySyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
        {

        }
    }
}
