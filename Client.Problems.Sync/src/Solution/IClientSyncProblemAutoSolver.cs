/*
 * Sets an automatic solution either on a single client sync problem or on a list of them.
 */
using System.Collections.Generic;

namespace Client.Problems.Sync.Solution {

    public interface IClientSyncProblemAutoSolver {

        void SetAutoSolveSolution(IClientSyncProblem pSyncProblem);

        void SetAutoSolveSolutions(List<IClientSyncProblem> pSyncProblems);
    }
}
