/*
 * Base for sync problems. The facts about the failed path are set once by the constructor, while
 * counting retries is left to subclasses through the protected field that Retries reads. Solve
 * does nothing and returns false until a subclass overrides it. Subclasses report results through
 * OnSolveSuccess and OnSolveFailed, which raise the events only when handlers are attached.
 */
using System;
using IO;
using IO.Path;

namespace Problems.Sync
{
    /// <summary>
    /// A path that failed to sync, with the error and the side it came from. Subclasses solve it;
    /// retries counts the attempts.
    /// </summary>
    public abstract class SyncProblem : ISyncProblem
    {
        protected int retries;

        protected SyncProblem(IPath pPath, NodeType pNodeType, SyncError pSyncError, PathOrigin pPathOrigin, int pMaxRetries)
        {
            Path = pPath;
            NodeType = pNodeType;
            SyncError = pSyncError;
            PathOrigin = pPathOrigin;
            MaxRetries = pMaxRetries;
        }

        public IPath Path { get; }
        public NodeType NodeType { get; }
        public SyncError SyncError { get; }
        public PathOrigin PathOrigin { get; }
        public int Retries => retries;
        public int MaxRetries { get; }

        public event EventHandler<SyncProblemEventArgs> SolveSuccess;
        public event EventHandler<SyncProblemEventArgs> SolveFailed;

        public virtual bool Solve(bool autoSolve) => false;

        protected void OnSolveSuccess(SyncProblemEventArgs e) => SolveSuccess?.Invoke(this, e);

        protected void OnSolveFailed(SyncProblemEventArgs e) => SolveFailed?.Invoke(this, e);

        /// <summary>
        /// Path?.Relative keeps ToString working when Path is null.
        /// </summary>
        public override string ToString() => $"{SyncError} ({PathOrigin}) on {Path?.Relative}";
    }
}
