/*
 * Keeps the client's list of sync problems, building each one through a single shared solution
 * factory and refusing duplicates. Both add methods follow the same steps: reject a match already
 * in the list, build the problem with a limit of 3 retries, hook its SolveSuccess to the base
 * handler, store it and notify listeners of the remaining count.
 */
using System;
using System.Linq;

using IO.Path;

using Problems.Sync;
using Problems.Sync.Solution;

using SoldeLor.DB;

namespace Client.Problems.Sync
{
    public class ClientSyncProblems : SyncProblems<IClientSyncProblem>, IClientSyncProblems
    {
        private ISyncProblemSolutionFactory<IClientSyncProblem> syncProblemSolutionFactory;

        public ClientSyncProblems(ISyncProblemSolutionFactory<IClientSyncProblem> pSyncProblemSolutionFactory)
        {
            syncProblemSolutionFactory = pSyncProblemSolutionFactory;
        }

        public override bool AddSyncProblem(IPath pPath, IO.NodeType pNodeType, SyncError pSyncError, PathOrigin pPathOrigin)
        {
            // A problem counts as a duplicate only when both path and error match, so the same
            // path with a different error is added as a second problem.
            if (syncProblems.Any(sp => sp.Path.Equals(pPath) && sp.SyncError == pSyncError))
            {
                return false;
            }

            IClientSyncProblem problem = new ClientSyncProblem(pPath, pNodeType, pSyncError, pPathOrigin, 3, syncProblemSolutionFactory);
            problem.SolveSuccess += SyncProblem_SolveSuccess;
            syncProblems.Add(problem);
            OnNotifyRemainingSyncProblems();
            return true;
        }

        public bool AddConflictSyncProblem(IPath pPath, IO.NodeType pNodeType, EventType pLocalEventType, EventType pRemoteEventType, long pLocalSize, long pRemoteSize, DateTime pLocalModifyDate, DateTime pRemoteModifyDate)
        {
            // Conflict problems always carry SyncError.Conflict, so this also rejects a conflict
            // for the path that was already added through AddSyncProblem.
            if (syncProblems.Any(sp => sp.Path.Equals(pPath) && sp.SyncError == SyncError.Conflict))
            {
                return false;
            }

            IConflictSyncProblem problem = new ConflictSyncProblem(pPath, pNodeType, 3, syncProblemSolutionFactory, pLocalEventType, pRemoteEventType, pLocalSize,
                pRemoteSize, pLocalModifyDate, pRemoteModifyDate);
            problem.SolveSuccess += SyncProblem_SolveSuccess;
            syncProblems.Add(problem);
            OnNotifyRemainingSyncProblems();
            return true;
        }
    }
}
