/*
 * Moves a file and reports the outcome through the Moved event. The event carries true after the
 * base run returns, or false if an exception escapes, which is then rethrown. Both Execute
 * overloads behave this way and differ only in whether they pass the calling action to the base.
 */
using System;
using System.Threading;

namespace SoldeLor.Syncing
{

    public class MoveFileSyncHandleAction : FileSyncHandleAction, ISyncHandleActionMoved
    {
        public event MovedAction Moved;
  
        public MoveFileSyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
        {

        }

        public override void Execute()
        {
            try
            {
                base.Execute();
                Moved?.Invoke(this, true);
            }
            catch (Exception)
            {
                Moved?.Invoke(this, false);
                throw;
            }
        }

        public override  void Execute(ISyncHandleAction callingAction)
        {
            try
            {
                base.Execute(callingAction);
                Moved?.Invoke(this, true);
            }
            catch (Exception)
            {
                Moved?.Invoke(this, false);
                throw;
            }
        }
    }
}
