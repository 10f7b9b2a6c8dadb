/*
 * Base for every sync action: it runs its handler, then hands off to the actions linked to it.
 * Once this action's run ends, children added through LinkToParent or AddToChildActions are queued
 * on AsyncHandlerQueueController, whether Run succeeded or threw. A cancelled token stops this
 * hand-off. Directory actions that wait on several children are queued only after their last
 * pending path is removed.
 */
using Logging;
using SoldeLor.Event;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SoldeLor.Syncing
{
    public abstract class SyncHandleAction : ISyncHandleAction
    {
        private static readonly ILog _Log = LogManager.GetClassLogger(typeof(SyncHandleAction));
        private CancellationToken _Token;

        public ISyncHandler Handler { get; private set; }
        public bool Linked { get; set; }
        public Guid UniqueId { get; private set; }
        protected List<ISyncHandleAction> _ChildActions = new List<ISyncHandleAction>();

        public SyncHandleAction(ISyncHandler handler, CancellationToken token)
        {
            Handler = handler;
            _Token = token;
            // The action shares its handler's id, which AsyncActionLocker uses as its key. Two
            // actions on one handler therefore cannot be tracked at the same time.
            UniqueId = handler.UniqueId;
        }
        /// <summary>
        /// An exception from Run is caught here, logged at debug level and not rethrown. On
        /// cancellation, neither path queues anything.
        /// </summary>
        public virtual void Execute()
        {
            try
            {
                Handler.Run();
                if (_Token.IsCancellationRequested)
                {
                    return;
                }
                HandleChildActions(this, true);
            }
            catch (Exception ex)
            {
                if (_Token.IsCancellationRequested)
                {
                    return;
                }
                HandleChildActions(this, false);
                _Log.Debug("[EXECUTE HANDLER] Error=" + ex.Message);
            }
           
        }

        public virtual void Execute(ISyncHandleAction callingAction)
        {
            try
            {
                Handler.Run();
                if (_Token.IsCancellationRequested)
                {
                    return;
                }
                HandleChildActions(this, true);
            }
            catch (Exception ex)
            {
                if (_Token.IsCancellationRequested)
                {
                    return;
                }
                HandleChildActions(this, false);
                _Log.Debug("[EXECUTE HANDLER] Error=" + ex.Message);
            }
        }

        /// <summary>
        /// Each child receives this action's completion. A child that waits on several paths is
        /// queued only when its count reaches zero, and any child whose handler IsBusy is skipped.
        /// Children are queued under this action's SyncId. Clearing the list afterwards means a
        /// second call queues nothing.
        /// </summary>
        public void HandleChildActions(ISyncHandleAction action, bool success)
        {
            _ChildActions.ForEach(a =>
            {
                if (a is ISyncHandleActionAfterChildren)
                {
                    ISyncHandleActionAfterChildren delDirAction = a as ISyncHandleActionAfterChildren;
                    delDirAction.ParentCompleted(action);
                    if (delDirAction.DependingPathCount == 0)
                    {
                        if(!delDirAction.Handler.IsBusy)
                        {
                            if(action == null)
                            {
                                AsyncHandlerQueueController.Instance.AddAction(Handler.SyncId, a);
                            }
                            else                       
                            {
                                AsyncHandlerQueueController.Instance.AddAction(Handler.SyncId, a, action);
                            }
                            
                        }
                     
                    }
                    
                }
                else
                {
                    if(!a.Handler.IsBusy)
                    {
                        if(action == null)
                        {
                            AsyncHandlerQueueController.Instance.AddAction(Handler.SyncId, a);
                        }
                        else
                        {
                            AsyncHandlerQueueController.Instance.AddAction(Handler.SyncId, a, action);
                        }
                        
                    }
                 
                }
            });
            _ChildActions.Clear();
        }

        /// <summary>
        /// The given action is marked Linked, which makes the linker drop it from the list it
        /// returns. This action's HandleChildActions queues it after this action runs.
        /// </summary>
        public void LinkToParent(IDirectorySyncHandleAction action)
        {
            action.Linked = true;
            _ChildActions.Add(action);
        }

        public override int GetHashCode()
        {
            // For example, hashes of 1, 2 and 3 give ((44*8+1)*8+2)*8+3 = 22611. Overflow wraps in
            // the default unchecked context.
            int hashCode = 44;
            hashCode = hashCode * 8 + Handler.GetHashCode();
            hashCode = hashCode * 8 + _Token.GetHashCode();
            hashCode = hashCode * 8 + UniqueId.GetHashCode();
            return hashCode;
        }



    }
}
