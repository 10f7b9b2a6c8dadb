/*
 * Wraps one client-side sync failure so it can be retried. Solve asks the injected factory for a
 * solution object that matches the problem's current solution info, runs it, counts the attempt
 * and raises a success or failure event. SetSolutionInfo, or auto-solving inside the factory, must
 * come before Solve, because the factory reads that info to pick the solution.
 */
using System;

using IO.Path;

using Problems.Sync;
using Problems.Sync.Solution;

using Client.Problems.Sync.Solution;

namespace Client.Problems.Sync
{
    internal class ClientSyncProblem : SyncProblem, IClientSyncProblem
    {
        private readonly ISyncProblemSolutionFactory<IClientSyncProblem> syncProblemSolutionFactory;

        private ISyncProblemSolutionInfo syncProblemSolutionInfo;

        public ISyncProblemSolutionInfo SyncProblemSolutionInfo => syncProblemSolutionInfo;

        public ClientSyncProblem(IPath pPath, IO.NodeType pNodeType, SyncError pSyncError, PathOrigin pPathOrigin, int pMaxRetries, ISyncProblemSolutionFactory<IClientSyncProblem> pSyncProblemSolutionFactory)
            : base(pPath, pNodeType, pSyncError, pPathOrigin, pMaxRetries)
        {
            syncProblemSolutionFactory = pSyncProblemSolutionFactory;
        }

        public void SetSolutionInfo(ISyncProblemSolutionInfo pSyncProblemSolutionInfo)
        {
            syncProblemSolutionInfo = pSyncProblemSolutionInfo;
        }

        public override bool Solve(bool pAutoSolve)
        {
            bool solveSuccess = false;
            // Create sits outside the try, so an unknown solution type or missing solution info
            // throws to the caller. In that case no retry is counted and no event is raised.
            var problemSolution = syncProblemSolutionFactory.Create(this, pAutoSolve);
            try
            {
                solveSuccess = problemSolution.Solve();
            }
            catch (Exception)
            {
                solveSuccess = false;
            }

            retries++;

            if (solveSuccess)
            {
                OnSolveSuccess(new SyncProblemEventArgs(this));
            }
            else
            {
                OnSolveFailed(new SyncProblemEventArgs(this));
            }

            return solveSuccess;
        }
    }
}
