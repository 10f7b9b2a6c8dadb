/*
 * Describes a chosen solution: its type can only be read, while the solution path and elected
 * origin are set after creation through setters.
 */
using IO.Path;
using Problems.Sync;

namespace Client.Problems.Sync.Solution {

    public interface ISyncProblemSolutionInfo {

        SyncProblemSolutionType SyncProblemSolutionType { get; }

        IPath SolutionPath { get; }

        PathOrigin ElectedOrigin { get; }

        void SetSolutionPath(IPath pSolutionPath);

        void SetElectedOrigin(PathOrigin pElectedOrigin);
    }
}
