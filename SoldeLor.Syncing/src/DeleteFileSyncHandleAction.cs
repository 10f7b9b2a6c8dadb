/*
 * Deletes a file and reports the outcome through the completed event. The event carries true after
 * the base run returns, or false, followed by a rethrow, if an exception escapes the base run. A
 * directory action waiting on this file is added through AddToChildActions, so finishing this file
 * counts toward releasing that directory.
 */
using SoldeLor.Event;
using System;
using System.Threading;

namespace SoldeLor.Syncing
{
    public class DeleteFileSyncHandleAction : FileSyncHandleAction, ISyncHandleActionBeforeParent
    {
        public event CompleteAction completed;

        public DeleteFileSyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
        {

        }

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
