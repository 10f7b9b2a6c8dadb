/*
 * Settles a conflict by keeping one side's replica event for the path and dropping the other
 * side's. The elected origin picks the side: the losing side's events are deleted, and the first
 * remaining event of the winning side is set back to ToSync with a direction that sends it across.
 * A failure is logged and returned as false, while finding nothing left to keep still counts as
 * success.
 */
using System.Linq;

using IO.Path;

using Problems.Sync;

using Logging;
using Logging.Targets;

using SoldeLor.Client.Replica;
using SoldeLor.DB;

namespace Client.Problems.Sync.Solution
{
    public class ConflictSyncProblemSolution : ClientSyncProblemSolution
    {
        private readonly PathOrigin electedOrigin;
        private readonly ILog problemLog;

        public ConflictSyncProblemSolution(ISyncProblem pSyncProblem, PathOrigin pElectedOrigin, IClientLocalReplica pLocalReplica, LogGroup pLogger)
            : base(pSyncProblem, pLocalReplica, pLogger)
        {
            electedOrigin = pElectedOrigin;
            // This log is looked up by tag and may be null; every use here goes through ?., so a
            // missing log only silences the messages.
            problemLog = logger.GetLogFromRegex(LogTargets.AllProblemLogTag);
        }

        public override bool Solve()
        {
            try
            {
                HandleConflictEventsForPath(syncProblem.Path, electedOrigin);
            }
            catch (System.Exception pException)
            {
                problemLog?.Error($"{GetType().Name} failed to solve: ", pException);
                return false;
            }

            problemLog?.Info($"{GetType().Name} successfully solved. Conflict on path [{syncProblem.Path.Relative}] has been solved by choosing the [{electedOrigin}] version.");
            return true;
        }

        private void HandleConflictEventsForPath(IPath pPath, PathOrigin pElectedOrigin)
        {
            // When Client is elected, Remote events are deleted, Local is kept and the direction
            // is Upload. For any other origin, Local events are deleted, Remote is kept and the
            // direction is Download.
            SyncPathType toDelete = pElectedOrigin == PathOrigin.Client ? SyncPathType.Remote : SyncPathType.Local;
            localReplica.ReplicaEvents.Delete(pPath.Relative, toDelete); // delete version that wasn't chosen

            SyncPathType toKeep = toDelete == SyncPathType.Local ? SyncPathType.Remote : SyncPathType.Local;
            // Delete works on the relative path but this lookup uses the path key, and only the
            // first event of the kept type is updated.
            SoldeLor.DB.Models.Event toSolve = localReplica.ReplicaEvents.GetAllByPathKey(pPath.Key).Where(e => e.GetSyncType() == toKeep).FirstOrDefault(); // Get other version
            if (toSolve == null) // its possible another version for conflictresolve exists; we want to always solve with whatever remains
            {
                problemLog?.Info($"Nothing to do for resolving conflict on path [{pPath.Relative}], {pElectedOrigin.ToString()} version chosen but no {toKeep.ToString()} event found: already solved.");
                return;
            }

            SyncDirection direction = toKeep == SyncPathType.Local ? SyncDirection.Upload : SyncDirection.Download;

            // Update event => make it flow!
            toSolve.SetSyncStatus(SyncStatus.ToSync);
            toSolve.SetSyncDirection(direction);
            localReplica.ReplicaEvents.Update(toSolve);
        }
    }
}
