/*
 * Picks an automatic fix for each client sync problem and stores it on the problem as solution
 * info, without applying it. DetermineSolutionType chooses the solution type from the error and
 * path origin. The matching setter then builds a SyncProblemSolutionInfo, and for renames it also
 * computes the target path. The local replica is used only for its path factory, which the rename
 * paths are created from.
 */
using System;
using System.Collections.Generic;
using IO.Path;
using Problems.Sync;
using SoldeLor.Replica;

namespace Client.Problems.Sync.Solution
{
    public class ClientSyncProblemAutosolver : IClientSyncProblemAutoSolver
    {
        private ILocalReplica localReplica;

        public ClientSyncProblemAutosolver(ILocalReplica pLocalReplica)
        {
            localReplica = pLocalReplica;
        }

        /// <summary>
        /// Writes the solution info into the problem; for Conflict the existing info is left
        /// untouched, so an elected origin must already be set.
        /// </summary>
        public void SetAutoSolveSolution(IClientSyncProblem pSyncProblem)
        {
            var solutionType = DetermineSolutionType(pSyncProblem);
            switch (solutionType)
            {
                case SyncProblemSolutionType.Rename:
                    SetRenameSolution(pSyncProblem);
                    break;
                case SyncProblemSolutionType.RenameLocal:
                    SetRenameLocalSolution(pSyncProblem);
                    break;
                case SyncProblemSolutionType.Conflict:
                    break;
                case SyncProblemSolutionType.Ignore:
                    SetIgnoreSolution(pSyncProblem);
                    break;
                case SyncProblemSolutionType.Quarantine:
                    SetQuarantineSolution(pSyncProblem);
                    break;
                case SyncProblemSolutionType.Retry:
                    SetRetrySolution(pSyncProblem);
                    break;
                default:
                    throw new Exception($"Unknown SyncProblemSolutionType, can't create SyncProblemSolution for [{solutionType}] on path [{pSyncProblem.Path.Relative}]");
            }
        }

        /// <summary>
        /// Problems are handled one at a time in list order, and an empty list does nothing. An
        /// exception from one problem stops the loop, so the problems after it keep their previous
        /// solution info.
        /// </summary>
        public void SetAutoSolveSolutions(List<IClientSyncProblem> pSyncProblems)
        {
            foreach (IClientSyncProblem sp in pSyncProblems)
            {
                SetAutoSolveSolution(sp);
            }
        }

        private void SetRenameSolution(IClientSyncProblem pSyncProblem)
        {
            // Both rename variants share this path computation and differ only in the solution
            // type they record.
            IPath solutionPath = GetSolutionPathForRename(pSyncProblem);

            SyncProblemSolutionInfo solutionInfo = new SyncProblemSolutionInfo(SyncProblemSolutionType.Rename);
            solutionInfo.SetSolutionPath(solutionPath);
            pSyncProblem.SetSolutionInfo(solutionInfo);
        }

        private void SetRenameLocalSolution(IClientSyncProblem pSyncProblem)
        {
            IPath solutionPath = GetSolutionPathForRename(pSyncProblem);
            
            SyncProblemSolutionInfo solutionInfo = new SyncProblemSolutionInfo(SyncProblemSolutionType.RenameLocal);
            solutionInfo.SetSolutionPath(solutionPath);
            pSyncProblem.SetSolutionInfo(solutionInfo);
        }

        /// <summary>
        /// A case clash needs a new unique name because the characters are valid; other errors keep
        /// the name and only replace bad characters.
        /// </summary>
        private IPath GetSolutionPathForRename(IClientSyncProblem pSyncProblem)
        {
            IPath solutionPath;
            if (pSyncProblem.SyncError == SyncError.Case_Insensitivity)
            {
                // The new name is checked only against the local disk and is built from the
                // absolute path. For example, /dir/File.txt becomes /dir/File_v1.txt, or _v2 if
                // that file exists.
                solutionPath = ProblemPathStringUtilities.AppendNumberToPath(pSyncProblem.Path, pSyncProblem.NodeType, localReplica.PathFactory);
            }
            else
            {
                // Only the last segment changes and the parent stays the same. For example, on
                // Windows "a:b." becomes "a_b_", because the colon is replaced and the trailing
                // dot becomes an underscore.
                solutionPath = ProblemPathStringUtilities.ConstructNewPath(
                    ProblemPathStringUtilities.ReplaceInvalidCharsInFile(pSyncProblem.Path.Name),
                    pSyncProblem.Path,
                    localReplica.PathFactory
                    );
            }

            return solutionPath;
        }

        private void SetIgnoreSolution(IClientSyncProblem pSyncProblem)
        {
            pSyncProblem.SetSolutionInfo(new SyncProblemSolutionInfo(SyncProblemSolutionType.Ignore));
        }

        private void SetQuarantineSolution(IClientSyncProblem pSyncProblem)
        {
            pSyncProblem.SetSolutionInfo(new SyncProblemSolutionInfo(SyncProblemSolutionType.Quarantine));
        }

        private void SetRetrySolution(IClientSyncProblem pSyncProblem)
        {
            pSyncProblem.SetSolutionInfo(new SyncProblemSolutionInfo(SyncProblemSolutionType.Retry));
        }

        /// <summary>
        /// Server-origin name problems are renamed remotely and client-origin ones locally; a
        /// conflict whose side was already elected keeps its Conflict solution; every other error,
        /// including a conflict without an elected side, falls back to Retry.
        /// </summary>
        private SyncProblemSolutionType DetermineSolutionType(ISyncProblem pSyncProblem)
        {
            // The cast lets an existing Conflict solution survive. A problem that is not an
            // IClientSyncProblem, or that has no solution info yet, gives null here and moves on
            // to the checks below.
            if (pSyncProblem.SyncError == SyncError.Conflict
                && (pSyncProblem as IClientSyncProblem)?.SyncProblemSolutionInfo?.SyncProblemSolutionType == SyncProblemSolutionType.Conflict)
            {
                return SyncProblemSolutionType.Conflict;
            }

            // These three name errors count as renameable only when the origin is Server or
            // Client. With any other origin they fall through to Retry.
            if ((pSyncProblem.SyncError == SyncError.Invalid_Characters && pSyncProblem.PathOrigin == PathOrigin.Server)
                || (pSyncProblem.SyncError == SyncError.Case_Insensitivity && pSyncProblem.PathOrigin == PathOrigin.Server)
                || (pSyncProblem.SyncError == SyncError.Invalid_Filename && pSyncProblem.PathOrigin == PathOrigin.Server))
            {
                return SyncProblemSolutionType.Rename;
            }

            // Client-origin names are fixed on the local disk, so RenameLocal is used here instead
            // of Rename.
            if ((pSyncProblem.SyncError == SyncError.Invalid_Characters && pSyncProblem.PathOrigin == PathOrigin.Client)
                || (pSyncProblem.SyncError == SyncError.Case_Insensitivity && pSyncProblem.PathOrigin == PathOrigin.Client)
                || (pSyncProblem.SyncError == SyncError.Invalid_Filename && pSyncProblem.PathOrigin == PathOrigin.Client))
            {
                return SyncProblemSolutionType.RenameLocal;
            }

            // Errors not covered above, including Conflict with no elected side, are retried and
            // not renamed. The retry limit is set when the problem is created.
            return SyncProblemSolutionType.Retry;
        }
    }
}
