/*
 * Creates files with the base action's own steps. Deriving from the directory action lets the
 * linker link it under its parent directory's action.
 */
using System.Threading;

namespace SoldeLor.Syncing
{
    public class CreateFileSyncHandleAction : DirectorySyncHandleAction
    {
        public CreateFileSyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
        {

        }

        public override void Execute()
        {
            base.Execute();
        }

        public override void Execute(ISyncHandleAction callingAction)
        {
            base.Execute(callingAction);
        }
    }
}
