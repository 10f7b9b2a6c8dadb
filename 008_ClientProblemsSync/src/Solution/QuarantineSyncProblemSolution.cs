using System;

using IO.Path;
using Problems.Sync;
using Problems.Sync.Solution;
using SoldeLor.Client.Replica;
using Logging;
using Logging.Targets;

namespace Client.Problems.Sync.Solution
{
    public class QuarantineSyncProblemSolution : ClientSyncProblemSolution
    {
        private readonly ILog problemLog;

        public QuarantineSyncProblemSolution(ISyncProblem pSyncProblem, IClientLocalReplica pLocalReplica, LogGroup pLogger)
            : base(pSyncProblem, pLocalReplica, pLogger)
        {
            problemLog = logger.GetLogFromRegex(LogTargets.AllProblemLogTag);
        }

        public override bool Solve()
        {
            try
            {
                MoveFileToQuarantine(syncProblem.Path);
            }
            catch (System.Exception pException)
            {
                problemLog.Error($"{GetType().Name} failed to solve: ", pException);
                return false;
            }

            problemLog.Info($"{GetType().Name} successfully solved. Moved file [{syncProblem.Path.Relative}] to quarantine.");
            return true;
        }

        private void MoveFileToQuarantine(IPath pPath)
        {
            // The quarantine folder lies inside the replica root and is made on first use.
            string quarantineDir = System.IO.Path.Combine(localReplica.Root.Path.Absolute, "Quarantined Items");
            if (!System.IO.Directory.Exists(quarantineDir))
            {
                System.IO.Directory.CreateDirectory(quarantineDir);
            }

            // Only the name is kept, so equal names from different folders overwrite each other;
            // the copy leaves the original in place.
            string newAbsolutePath = System.IO.Path.Combine(quarantineDir, pPath.Name);
            System.IO.File.Copy(pPath.Absolute, newAbsolutePath, true);
        }
    }
}
