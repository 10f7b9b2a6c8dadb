/*
 * Solves a problem by adding its relative path to the user ignores as a temporary, partial ignore,
 * using the ignores held by the solution info provider. Any exception while adding is logged and
 * turned into a false result; otherwise success is logged and true is returned.
 */
using IO.Path;

using Problems.Sync;
using Problems.Sync.Solution;

using Ignores;
using Logging;
using Logging.Targets;

using SoldeLor.Client.Replica;

namespace Client.Problems.Sync.Solution
{
    public class IgnoreSyncProblemSolution : ClientSyncProblemSolution
    {
        private readonly ISyncProblemSolutionInfoProvider syncProblemSolutionInfoProvider;
        private readonly ILog problemLog;

        public IgnoreSyncProblemSolution(ISyncProblem pSyncProblem, IClientLocalReplica pLocalReplica, LogGroup pLogger, ISyncProblemSolutionInfoProvider pSyncProblemSolutionInfoProvider)
            : base(pSyncProblem, pLocalReplica, pLogger)
        {
            syncProblemSolutionInfoProvider = pSyncProblemSolutionInfoProvider;
            problemLog = logger.GetLogFromRegex(LogTargets.AllProblemLogTag);
        }

        public override bool Solve()
        {
            try
            {
                AddPathToIgnores(syncProblem.Path);
            }
            catch (System.Exception pException)
            {
                problemLog.Error($"{GetType().Name} failed to solve: ", pException);
                return false;
            }

            problemLog.Info($"{GetType().Name} successfully solved. Path [{syncProblem.Path.Relative}] has been added to UserIgnores as a TempIgnore.");
            return true;
        }

        private void AddPathToIgnores(IPath pPath)
        {
            syncProblemSolutionInfoProvider.Ignores.AddUserIgnore(pPath.Relative, UserIgnoreType.temp, UnisonIgnoreType.partial, true);
        }
    }
}
