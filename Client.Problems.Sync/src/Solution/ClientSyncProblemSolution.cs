/*
 * Base for the client's problem solutions, handing each subclass the local replica and log group
 * it was built with, while the problem itself goes to the base class.
 */
using Problems.Sync;
using Problems.Sync.Solution;
using SoldeLor.Client.Replica;
using Logging;

namespace Client.Problems.Sync.Solution
{
    public abstract class ClientSyncProblemSolution : SyncProblemSolution
    {
        protected IClientLocalReplica localReplica;
        protected LogGroup logger;

        public ClientSyncProblemSolution(ISyncProblem pSyncProblem, IClientLocalReplica pLocalReplica, LogGroup pLogger)
            : base(pSyncProblem)
        {
            localReplica = pLocalReplica;
            logger = pLogger;
        }
    }
}
