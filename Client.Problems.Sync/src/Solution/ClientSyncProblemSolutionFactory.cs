/*
 * Turns a client sync problem into the solution object that will act on it. When auto-solving, a
 * fresh ClientSyncProblemAutosolver receives the problem first. The solution type in the problem's
 * solution info then selects one of six solution classes, each built with the shared local replica
 * and log group. Rename and Ignore also get the solution info provider, and Rename, RenameLocal
 * and Conflict read their target path or elected origin from that same info.
 */
using System;

using Problems.Sync;
using Problems.Sync.Solution;

using Logging;

using SoldeLor.Client.Replica;

namespace Client.Problems.Sync.Solution
{
    /// <summary>
    /// Factory that creates <see cref="ISyncProblemSolution"/> based on a <see cref="SyncProblemSolutionType"/>.
    /// </summary>
    public class ClientSyncProblemSolutionFactory : ISyncProblemSolutionFactory<IClientSyncProblem>
    {
        private readonly IClientLocalReplica localReplica;
        private readonly ISyncProblemSolutionInfoProvider syncProblemSolutionInfoProvider;
        private readonly LogGroup logger;

        public ClientSyncProblemSolutionFactory(IClientLocalReplica pLocalReplica, ISyncProblemSolutionInfoProvider pSyncProblemSolutionInfoProvider, LogGroup pLogger)
        {
            localReplica = pLocalReplica;
            syncProblemSolutionInfoProvider = pSyncProblemSolutionInfoProvider;
            logger = pLogger;
        }

        /// <summary>
        /// Creates an ISyncProblemSolution based on a <see cref="SyncProblemSolutionType"/> returned from <see cref="ISyncProblem"/>.
        /// </summary>
        /// <param name="pSyncProblem">Used to determine which <see cref="ISyncProblemSolution"/> to use.</param>
        public ISyncProblemSolution Create(IClientSyncProblem pSyncProblem, bool pAutoSolve)
        {
            // This must come before the info is read below: without auto-solving, the problem's
            // solution info has to have been set already through SetSolutionInfo.
            if (pAutoSolve)
            {
                SetAutoSolveSolution(pSyncProblem);
            }

            // A null SyncProblemSolutionInfo throws a NullReferenceException here.
            SyncProblemSolutionType solutionType = pSyncProblem.SyncProblemSolutionInfo.SyncProblemSolutionType;

            switch (solutionType)
            {
                case SyncProblemSolutionType.Retry:
                    return new RetrySyncProblemSolution(pSyncProblem, localReplica, logger);
                case SyncProblemSolutionType.Ignore:
                    return new IgnoreSyncProblemSolution(pSyncProblem, localReplica, logger, syncProblemSolutionInfoProvider);
                case SyncProblemSolutionType.Quarantine:
                    return new QuarantineSyncProblemSolution(pSyncProblem, localReplica, logger);
                case SyncProblemSolutionType.Rename:
                    return new RenameSyncProblemSolution(pSyncProblem, pSyncProblem.SyncProblemSolutionInfo.SolutionPath, localReplica, logger, syncProblemSolutionInfoProvider);
                case SyncProblemSolutionType.RenameLocal:
                    return new RenameLocalSyncProblemSolution(pSyncProblem, pSyncProblem.SyncProblemSolutionInfo.SolutionPath, localReplica, logger);
                case SyncProblemSolutionType.Conflict:
                    return new ConflictSyncProblemSolution(pSyncProblem, pSyncProblem.SyncProblemSolutionInfo.ElectedOrigin, localReplica, logger);
                default:
                    // Any other enum value ends here, and because ClientSyncProblem.Solve calls
                    // Create outside its try, this exception reaches the caller of Solve.
                    throw new Exception($"Unknown SyncProblemSolutionType, can't create SyncProblemSolution for [{solutionType}] on path [{pSyncProblem.Path.Relative}]");
            }
        }

        private void SetAutoSolveSolution(IClientSyncProblem pSyncProblem)
        {
            // A new autosolver is built on every auto-solve call and shares only the local replica
            // with the factory.
            ClientSyncProblemAutosolver syncProblemAutosolver = new ClientSyncProblemAutosolver(localReplica); 
            syncProblemAutosolver.SetAutoSolveSolution(pSyncProblem);
        }
    }
}
