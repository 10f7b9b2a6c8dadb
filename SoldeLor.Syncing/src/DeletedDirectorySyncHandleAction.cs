/*
 * Deletes a directory only after all linked child actions under it have finished. Each linked
 * child path is held in a list, and a child's completion removes its path. When the list is empty,
 * the directory is queued and run. Execute without a caller runs at once and does not check the
 * list.
 */
using SoldeLor.Event;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SoldeLor.Syncing
{
    public class DeletedDirectorySyncHandleAction : DirectorySyncHandleAction, ISyncHandleActionBeforeParent, ISyncHandleActionAfterChildren
    {
        public event CompleteAction completed;
        public int DependingPathCount { get
            {
                return _DependingPaths.Count;
            } }
        private List<string> _DependingPaths = new List<string>();
        public DeletedDirectorySyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
        {

        }

        public override void Execute()
        {
            try
            {
                base.Execute();
                completed?.Invoke(this, true);
            }
            catch(Exception)
            {
                completed?.Invoke(this, false);
                throw;
            }
        }

        /// <summary>
        /// The caller's path is removed again here before the count is checked. List.Remove does
        /// nothing if ParentCompleted already took the path. While paths remain, the call returns
        /// without running or raising completed.
        /// </summary>
        public override  void Execute(ISyncHandleAction callingAction)
        {
            try
            {
                _DependingPaths.Remove(callingAction.Handler.CompareEvent.Event.Path);
                if(_DependingPaths.Count == 0)
                {
                    base.Execute();
                    completed?.Invoke(this, true);
                }
            }
            catch(Exception)
            {
                completed?.Invoke(this, false);
                throw;
            }
        }

        public void AddToChildActions(ISyncHandleActionBeforeParent action)
        {
            _ChildActions.Add(action);
        }

        public void AddDependingPath(string path)
        {
            if(!_DependingPaths.Contains(path))
            {
                _DependingPaths.Add(path);
            }
        }

        public void ParentCompleted(ISyncHandleAction action)
        {
            _DependingPaths.Remove(action.Handler.CompareEvent.Event.Path);
        }


        /// <summary>
        /// A failed child leaves its path in the list, so the count never reaches zero and the
        /// directory is not deleted. On success the path is removed. The handler unsubscribes
        /// first, so a later completed event from the same child does not reach it again.
        /// </summary>
        public void OnChildCompleted(ISyncHandleActionBeforeParent action, bool succeed)
        {
            action.completed -= OnChildCompleted;
            if (succeed == false)
            {
                return;
            }
            _DependingPaths.Remove(action.Handler.CompareEvent.Event.Path);
        }

        public void LinkChild(ISyncHandleActionBeforeParent action)
        {
            Linked = true;
            // Unlike AddDependingPath, this adds without a duplicate check.
            _DependingPaths.Add(action.Handler.CompareEvent.Event.Path);
            action.AddToChildActions(this);              
        }
    }
}
