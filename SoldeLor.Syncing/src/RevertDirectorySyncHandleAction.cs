/*
 * Reverts a directory only once the linked child actions below it have finished. It uses the same
 * path-list scheme as the deleted-directory action. ParentCompleted or OnChildCompleted removes
 * each linked child path, and Execute with a caller runs the base only when none remain. Execute
 * without a caller skips that check.
 */
using SoldeLor.Event;
using System.Collections.Generic;
using System.Threading;

using System;
namespace SoldeLor.Syncing
{
   
    public class RevertDirectorySyncHandleAction : DirectorySyncHandleAction, ISyncHandleActionBeforeParent, ISyncHandleActionAfterChildren
    {
        public event CompleteAction completed;
        public int DependingPathCount
        {
            get
            {
                return _DependingPaths.Count;
            }
        }
        private List<string> _DependingPaths = new List<string>();
        public RevertDirectorySyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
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

        /// <summary>
        /// Called once a child has finished. Removing the caller's path is harmless if
        /// ParentCompleted already removed it. If paths are left, the call returns and completed is
        /// not raised.
        /// </summary>
        public override void Execute(ISyncHandleAction callingAction)
        {
            try
            {
                _DependingPaths.Remove(callingAction.Handler.CompareEvent.Event.Path);
                if (_DependingPaths.Count == 0)
                {
                    base.Execute();
                    completed?.Invoke(this, true);
                }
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

        public void AddDependingPath(string path)
        {
            if (!_DependingPaths.Contains(path))
            {
                _DependingPaths.Add(path);
            }
        }

        public void ParentCompleted(ISyncHandleAction action)
        {
            _DependingPaths.Remove(action.Handler.CompareEvent.Event.Path);
        }

        /// <summary>
        /// A failure keeps the child's path listed, so this revert never runs. Unsubscribing first
        /// keeps any repeated event from this child out.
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

        /// <summary>
        /// Marks this action as linked, so the linker drops it from the top-level list. It also
        /// registers with the child, so the child's HandleChildActions later hands it the
        /// completion. Unlike AddDependingPath, this adds the path without a duplicate check.
        /// </summary>
        public void LinkChild(ISyncHandleActionBeforeParent action)
        {
            Linked = true;
            _DependingPaths.Add(action.Handler.CompareEvent.Event.Path);
            action.AddToChildActions(this);
        }
    }
}
