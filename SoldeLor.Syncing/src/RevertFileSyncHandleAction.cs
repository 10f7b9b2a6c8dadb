/*
 * Reverts a file and raises completed with true after the base run returns. If an exception
 * escapes, it raises completed with false and rethrows. A directory revert or delete linked to
 * this file is added through AddToChildActions. When this file's run ends, the base hands that
 * directory its completion, which may queue it.
 */
using SoldeLor.Event;
using System.Threading;

using System;
namespace SoldeLor.Syncing
{
 
    public class RevertFileSyncHandleAction : FileSyncHandleAction, ISyncHandleActionBeforeParent
    {
        public RevertFileSyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
        {

        }
        public event CompleteAction completed;

        public override void Execute()
        {
            try
            {
                base.Execute();
                completed?.Invoke(this, true);
            }
            catch (Exception)
            {
                completed?.Invoke(this, false);
                throw;
            }
        }

        public override void Execute(ISyncHandleAction callingAction)
        {
            try
            {
                base.Execute(callingAction);
                completed?.Invoke(this, true);
            }
            catch (Exception)
            {
                completed?.Invoke(this, false);
                throw;
            }
        }

        public void AddToChildActions(ISyncHandleActionBeforeParent action)
        {
            _ChildActions.Add(action);
        }
    }
}
