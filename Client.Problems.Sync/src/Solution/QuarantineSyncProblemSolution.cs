/*
 * Solves a problem by moving the file out of the replica into a "Quarantined Items" directory
 * directly under the replica root, creating that directory on first use. Any exception, such as a
 * missing source file, is logged and makes Solve return false.
 */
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
            // The directory is built from the replica root's absolute path, so every quarantined
            // file lands in one flat directory whatever folder it came from.
            string quarantineDir = System.IO.Path.Combine(localReplica.Root.Path.Absolute, "Quarantined Items");
            if (!System.IO.Directory.Exists(quarantineDir))
            {
                System.IO.Directory.CreateDirectory(quarantineDir);
            }

            // Only the name is kept; a name already quarantined (from another folder) gets _v1, _v2
            // and so on. The move takes the file out of the replica.
            string newAbsolutePath = System.IO.Path.Combine(quarantineDir, pPath.Name);
            // Example: quarantining docs/a.tar.gz when a.tar.gz is already there tries
            // a.tar_v1.gz, then a.tar_v2.gz, because only the last extension is split off.
            for (int i = 1; System.IO.File.Exists(newAbsolutePath); i++)
                newAbsolutePath = System.IO.Path.Combine(quarantineDir, $"{System.IO.Path.GetFileNameWithoutExtension(pPath.Name)}_v{i}{System.IO.Path.GetExtension(pPath.Name)}");
            System.IO.File.Move(pPath.Absolute, newAbsolutePath);
        }
    }
}
