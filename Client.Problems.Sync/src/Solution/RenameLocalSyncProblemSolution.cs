/*
 * Solves a problem by renaming the local file or directory to a given new path, then bringing the
 * replica's index, archive and events in line with the move. The rename on disk happens first. For
 * conflicts, the remote event of the old path is queued for download; for other errors, the old
 * path is dropped from the archive along with its events. In both cases new local events of type
 * New are queued for the new path and, for a directory, for every child found under it.
 */
using System;
using System.Linq;

using SoldeLor.DB;
using SoldeLor.DB.Models.Info;

using IO;
using IO.Path;

using Problems.Sync;

using Logging;
using Logging.Targets;

using SoldeLor.Client.Replica;

namespace Client.Problems.Sync.Solution
{
    public class RenameLocalSyncProblemSolution : ClientSyncProblemSolution
    {
        private readonly IPath newPath;
        private readonly ILog problemLog;

        public RenameLocalSyncProblemSolution(ISyncProblem pSyncProblem, IPath pNewPath, IClientLocalReplica pLocalReplica, LogGroup pLogger)
            : base(pSyncProblem, pLocalReplica, pLogger)
        {
            newPath = pNewPath;
            problemLog = logger.GetLogFromRegex(LogTargets.AllProblemLogTag);
        }

        public override bool Solve()
        {
            try
            {
                // The move runs before any replica change, so if it throws, the replica is left
                // untouched and Solve returns false. A failure later in the bookkeeping leaves the
                // move on disk in place.
                RenameLocalPath(newPath);
                if (syncProblem.SyncError == SyncError.Conflict)
                {
                    HandleNodesAndEventsForConflictRename(newPath);
                }
                else
                {
                    HandleNodesAndEventsForRename(newPath);
                }
            }
            catch (Exception pException)
            {
                problemLog.Error($"{GetType().Name} failed to solve: ", pException);
                return false;
            }

            problemLog.Info($"{GetType().Name} successfully solved. Local problem path [{syncProblem.Path.Relative}] has been renamed to [{newPath.Relative}].");
            return true;
        }

        private void RenameLocalPath(IPath pNewPath)
        {
            string oldAbsolutePath = syncProblem.Path.Absolute;
            string newAbsolutePath = pNewPath.Absolute;

            // The node type recorded on the problem, not a check of the disk, decides between
            // Directory.Move and File.Move.
            if (syncProblem.NodeType == NodeType.Directory)
            {
                System.IO.Directory.Move(oldAbsolutePath, newAbsolutePath);
            }
            else
            {
                System.IO.File.Move(oldAbsolutePath, newAbsolutePath);
            }
        }

        private void HandleNodesAndEventsForRename(IPath pNewPath)
        {
            localReplica.Indexer.IndexPath(pNewPath);

            localReplica.ReplicaChanges.NotifyEventChanges = true;

            IClientEventInfo newPathEventInfo = ConstructNewEventInfo(pNewPath, syncProblem.NodeType);
            localReplica.ReplicaChanges.CreateEvent(newPathEventInfo.Path, newPathEventInfo);

            if (syncProblem.NodeType == NodeType.File)
            {
                // REMOVE FILE FROM ARCHIVE!
                localReplica.Archive.RemoveFile(syncProblem.Path);
                // ACCEPT LOCAL VERSION!
                localReplica.ReplicaChanges.DeleteEvent(syncProblem.Path.Relative);
            }
            else
            {
                // REMOVE DIRECTORY & ITS CHILDREN FROM ARCHIVE!
                localReplica.Archive.RemoveDirectory(syncProblem.Path);
                // ACCEPT LOCAL VERSIONS OF THE DIRECTORY AND ANY CHILDREN!
                localReplica.ReplicaChanges.DeleteEventsRecursive(syncProblem.Path.Relative);
                // This call comes after the old events are deleted recursively and after IndexPath
                // on the new path, so the children read from the archive are those under the new
                // path.
                CreateNewEventsForMovedDirectory(pNewPath);
            }
        }

        private void HandleNodesAndEventsForConflictRename(IPath pNewPath)
        {
            localReplica.Indexer.IndexPath(pNewPath);

            localReplica.ReplicaChanges.NotifyEventChanges = true;

            IClientEventInfo newPathEventInfo = ConstructNewEventInfo(pNewPath, syncProblem.NodeType);
            localReplica.ReplicaChanges.CreateEvent(newPathEventInfo.Path, newPathEventInfo);

            // Unlike the plain rename, this leaves the old path's archive entries alone, and it
            // creates child events before the old local events are deleted.
            if (syncProblem.NodeType == NodeType.Directory)
            {
                CreateNewEventsForMovedDirectory(pNewPath);
            }

            // Only events of the Local sync type are removed by relative path; the remote event at
            // the old path stays for the step below.
            localReplica.ReplicaEvents.Delete(syncProblem.Path.Relative, SyncPathType.Local);

            // Update old remote version to revert
            var originalEvent = localReplica.ReplicaEvents.GetAllByPathKey(syncProblem.Path.Key).Where(e => e.GetSyncType() == SyncPathType.Remote).FirstOrDefault();
            // With no remote event under the old key, nothing is queued for the old path and only
            // the renamed copy remains.
            if (originalEvent != null)
            {
                originalEvent.SetSyncStatus(SyncStatus.ToSync);
                originalEvent.SetSyncDirection(SyncDirection.Download);
                localReplica.ReplicaEvents.Update(originalEvent);
            }
        }

        private void CreateNewEventsForMovedDirectory(IPath pDirectoryPath)
        {
            // Traversal is depth-first: each child directory's own children get events before the
            // next sibling is handled, so every level under the moved directory gets a New event.
            foreach (INodeInfo pathOfMovedChild in localReplica.Archive.GetDirectoryChildren(pDirectoryPath))
            {
                IClientEventInfo childEventInfo = ConstructNewEventInfo(pathOfMovedChild.Path, pathOfMovedChild.Type);
                localReplica.ReplicaChanges.CreateEvent(childEventInfo.Path, childEventInfo);
                if (pathOfMovedChild.Type == NodeType.Directory)
                {
                    CreateNewEventsForMovedDirectory(pathOfMovedChild.Path);
                }
            }
        }

        private static IClientEventInfo ConstructNewEventInfo(IPath pPath, NodeType pNodeType)
        {
            IClientEventInfo newPathEventInfo = new ClientEventInfo(pPath, EventType.New, pNodeType)
            {
                SyncDirection = SyncDirection.None,
                SyncStatus = SyncStatus.ToSync,
                SyncType = SyncPathType.Local
            };

            // Path holds the relative form and PathKey the key, matching how the old path's events
            // are deleted by relative path and looked up by key.
            newPathEventInfo.Path = pPath.Relative;
            newPathEventInfo.PathKey = pPath.Key;
            newPathEventInfo.HighPriority = false;
            newPathEventInfo.RecursiveMode = RecursiveMode.None;
            newPathEventInfo.Revert = false;

            return newPathEventInfo;
        }
    }
}
