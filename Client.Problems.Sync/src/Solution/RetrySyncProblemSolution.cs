/*
 * Retries a sync problem by marking the first replica event stored under the problem path's key as
 * ToSync and saving it back to the local replica. When no event exists, nothing changes and Solve
 * still returns true. Only an exception makes Solve return false, after it is logged.
 */
using IO.Path;
using Logging;
using Logging.Targets;
using Problems.Sync;
using SoldeLor.Client.Replica;
using SoldeLor.DB;
using System;
using System.Linq;

namespace Client.Problems.Sync.Solution {

    public class RetrySyncProblemSolution : ClientSyncProblemSolution {

        public RetrySyncProblemSolution(ISyncProblem pSyncProblem, IClientLocalReplica pLocalReplica, LogGroup pLogger) : base(pSyncProblem, pLocalReplica, pLogger) {

            problemLog = logger.GetLogFromRegex(LogTargets.AllProblemLogTag);
        }

        public override bool Solve() {

            try {

                UpdateEventForPath(syncProblem.Path);

            } catch (Exception e) {

                problemLog.Error(GetType().Name + " failed to solve: ", e);
                return false;
            }

            problemLog.Info(GetType().Name + " successfully solved. Retry is either not needed anymore or will retry event for path [" + syncProblem.Path.Relative + "].");
            return true;
        }

        private void UpdateEventForPath(IPath pPath) {

            // Only the first event for the key is taken, and any further events under the same key
            // are left as they are.
            var eventToUpdate = localReplica.ReplicaEvents.GetAllByPathKey(pPath.Key).FirstOrDefault();

            if (eventToUpdate == null) {

                problemLog.Info("No event found for [" + syncProblem.Path.Relative + "] - retrying not necessary anymore.");
                return;
            }

            eventToUpdate.SetSyncStatus(SyncStatus.ToSync);
            localReplica.ReplicaEvents.Update(eventToUpdate);
        }

        private readonly ILog problemLog;
    }
}
