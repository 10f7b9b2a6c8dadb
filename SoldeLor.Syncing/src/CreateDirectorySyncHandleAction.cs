/*
 * Adds a Created event to the base directory action and keeps its execution unchanged.
 */
using System.Threading;

namespace SoldeLor.Syncing
{
    public  class CreateDirectorySyncHandleAction : DirectorySyncHandleAction
    {
        public event CreatedAction Created;
      
        public CreateDirectorySyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
        {

        }

    }
}
