/*
 * Holds a sync problem's chosen solution: the solution type is fixed at construction, while the
 * solution path and elected origin are filled in later through their setters.
 */
using IO.Path;
using Problems.Sync;

namespace Client.Problems.Sync.Solution {

    public class SyncProblemSolutionInfo : ISyncProblemSolutionInfo {

        public SyncProblemSolutionType SyncProblemSolutionType {

            get {
                return syncProblemSolutionType;
            }
        }

        public IPath SolutionPath {

            get {
                return solutionPath;
            }
        }

        public PathOrigin ElectedOrigin {

            get {
                return electedOrigin;
            }
        }

        private SyncProblemSolutionType syncProblemSolutionType;
        /// <summary>
        /// The solution path and elected origin keep their default values until their setters run,
        /// and no check is made on what is set.
        /// </summary>
        private IPath solutionPath;
        private PathOrigin electedOrigin;

        public SyncProblemSolutionInfo(SyncProblemSolutionType pSyncProblemSolutionType) {

            syncProblemSolutionType = pSyncProblemSolutionType;
        }

        public void SetSolutionPath(IPath pSolutionPath) {

            solutionPath = pSolutionPath;
        }

        public void SetElectedOrigin(PathOrigin pElectedOrigin) {

            electedOrigin = pElectedOrigin;
        }
    }
}
