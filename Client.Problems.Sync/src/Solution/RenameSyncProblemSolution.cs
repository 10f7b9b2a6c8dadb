/*
 * Solves a sync problem by moving the problem path to a new path on remote storage with the Mv
 * storage API request, then deleting the local replica events stored under the old relative path.
 * Solve runs these two steps in that order and returns true only when both finish. Any exception,
 * including a non-success API response, is logged to the problem log and Solve returns false.
 */
using API;
using API.Request;
using API.Response;
using Client.Accounts;
using IO.Path;
using Logging;
using Logging.Targets;
using Problems.Sync;
using Problems.Sync.Solution;
using SoldeLor.Client.Replica;
using System;

namespace Client.Problems.Sync.Solution {

    public class RenameSyncProblemSolution : ClientSyncProblemSolution {

        public RenameSyncProblemSolution(ISyncProblem pSyncProblem, IPath pNewPath, IClientLocalReplica pLocalReplica, LogGroup pLogger, ISyncProblemSolutionInfoProvider pSyncProblemSolutionInfoProvider) : base(pSyncProblem, pLocalReplica, pLogger) {

            syncProblemSolutionInfoProvider = pSyncProblemSolutionInfoProvider;
            problemLog = logger.GetLogFromRegex(LogTargets.AllProblemLogTag);

            newPath = pNewPath;
        }

        public override bool Solve() {

            try {

                // The remote move runs first, so if it throws, the old path's local events stay in
                // place.
                RenameRemotePath(newPath);
                HandleOldPathEvents();

            } catch (Exception e) {

                problemLog.Error(GetType().Name + " failed to solve: ", e);
                return false;
            }

            problemLog.Info(GetType().Name + " successfully solved. Remote problem path [" + syncProblem.Path.Relative + "] has been renamed to [" + newPath.Relative + "].");
            return true;
        }

        private void RenameRemotePath(IPath pNewPath) {

            // The storage URI is set on StorageRequest from the provider's StorageAPIUrl before
            // each request is built.
            StorageRequest.SetUri(new Uri(syncProblemSolutionInfoProvider.StorageAPIUrl));

            API.Request.Mv request = new API.Request.Mv(syncProblemSolutionInfoProvider.WorkspaceName, syncProblemSolutionInfoProvider.AccountToken, syncProblemSolutionInfoProvider.LocationID, syncProblemSolutionInfoProvider.ClientVersion, syncProblem.Path.Relative, pNewPath.Relative);
            API.Response.Mv response = new RequestFactory().Send<API.Response.Mv>(request);

            // A non-success status is turned into an exception, so Solve reports it through its
            // single catch and returns false.
            if (response.Status != Status.Success) {
                throw new Exception("Move API task failed: " + response.Message);
            }
        }

        private void HandleOldPathEvents() {

            localReplica.ReplicaEvents.Delete(syncProblem.Path.Relative);
        }

        private readonly ISyncProblemSolutionInfoProvider syncProblemSolutionInfoProvider;

        private readonly IPath newPath;

        private readonly ILog problemLog;
    }
}
