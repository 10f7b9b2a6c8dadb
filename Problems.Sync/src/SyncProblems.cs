/*
 * Keeps a lock-guarded list of sync problems of one type and solves them in a batch. Subclasses
 * fill the list, since AddSyncProblem here adds nothing and returns false.
 * SyncProblem_SolveSuccess is the handler that removes a solved problem, unhooks itself and
 * reports the remaining count through RemainingSyncProblemsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IO;
using IO.Path;

namespace Problems.Sync
{
    public interface ISyncProblems<T> where T : ISyncProblem
    {
        event EventHandler<int> RemainingSyncProblemsChanged;

        bool AddSyncProblem(IPath pPath, NodeType pNodeType, SyncError pSyncError, PathOrigin pPathOrigin);

        IEnumerable<T> GetAll();

        /// <summary>
        /// Tries to solve every problem; a solved problem leaves the list. Problems that used up
        /// their retries are not tried again when autoSolve is set.
        /// </summary>
        void SolveAll(bool autoSolve);
    }

    public abstract class SyncProblems<T> : ISyncProblems<T> where T : ISyncProblem
    {
        protected readonly List<T> syncProblems = new List<T>();

        public event EventHandler<int> RemainingSyncProblemsChanged;

        protected SyncProblems() { }

        public virtual bool AddSyncProblem(IPath pPath, NodeType pNodeType, SyncError pSyncError, PathOrigin pPathOrigin) => false;

        public IEnumerable<T> GetAll()
        {
            // Returns a copy taken under the lock, so callers, SolveAll among them, can iterate
            // while solved problems are removed from the list.
            lock (syncProblems)
                return syncProblems.ToList();
        }

        public void SolveAll(bool autoSolve)
        {
            foreach (var problem in GetAll())
            {
                // Example: with MaxRetries 3 and Retries 3, the problem is skipped on auto-solve
                // but is still tried when autoSolve is false.
                if (autoSolve && problem.Retries >= problem.MaxRetries)
                    continue;
                problem.Solve(autoSolve);
            }
        }

        protected void SyncProblem_SolveSuccess(object sender, SyncProblemEventArgs e)
        {
            lock (syncProblems)
                syncProblems.Remove((T)e.SyncProblem);
            e.SyncProblem.SolveSuccess -= SyncProblem_SolveSuccess;
            OnNotifyRemainingSyncProblems();
        }

        protected void OnNotifyRemainingSyncProblems()
        {
            RemainingSyncProblemsChanged?.Invoke(this, syncProblems.Count);
        }
    }
}
