/*
 * Describes a sync failure on one path: its error, origin, node type and retry counts, plus the
 * events raised when a solve attempt succeeds or fails. The event args carry the problem itself.
 */
using System;
using IO;
using IO.Path;

namespace Problems.Sync
{
    public interface ISyncProblem
    {
        IPath Path { get; }

        NodeType NodeType { get; }

        SyncError SyncError { get; }

        PathOrigin PathOrigin { get; }

        int Retries { get; }

        int MaxRetries { get; }

        event EventHandler<SyncProblemEventArgs> SolveSuccess;

        event EventHandler<SyncProblemEventArgs> SolveFailed;

        bool Solve(bool autoSolve);
    }

    public class SyncProblemEventArgs : EventArgs
    {
        public SyncProblemEventArgs(ISyncProblem pSyncProblem)
        {
            SyncProblem = pSyncProblem;
        }

        public ISyncProblem SyncProblem { get; }
    }
}
