/*
 * Adds a solution info to a sync problem, which is read back and replaced through SetSolutionInfo.
 */
using Client.Problems.Sync.Solution;
using Problems.Sync;

namespace Client.Problems.Sync {

    public interface IClientSyncProblem : ISyncProblem {

        ISyncProblemSolutionInfo SyncProblemSolutionInfo { get; }

        void SetSolutionInfo(ISyncProblemSolutionInfo pSyncProblemSolutionInfo);
    }
}
