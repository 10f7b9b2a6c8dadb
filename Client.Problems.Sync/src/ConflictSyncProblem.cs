/*
 * A sync problem fixed to SyncError.Conflict and PathOrigin.Client that also carries both sides of
 * the conflict: the event type, size and modification date of the local and of the remote version.
 * These values are set once in the constructor and exposed read-only, and solving works exactly as
 * for any ClientSyncProblem.
 */
using System;
using IO.Path;
using Problems.Sync;
using Problems.Sync.Solution;
using SoldeLor.DB;

namespace Client.Problems.Sync
{
    internal class ConflictSyncProblem : ClientSyncProblem, IConflictSyncProblem
    {
        public EventType LocalEventType { get; }
        public EventType RemoteEventType { get; }
        public long LocalSize { get; }
        public long RemoteSize { get; }
        public DateTime LocalModifyDate { get; }
        public DateTime RemoteModifyDate { get; }

        public ConflictSyncProblem(IPath pPath, IO.NodeType pNodeType, int pMaxRetries, ISyncProblemSolutionFactory<IClientSyncProblem> pSyncProblemSolutionFactory,
            EventType pLocalEventType, EventType pRemoteEventType, long pLocalSize, long pRemoteSize, DateTime pLocalModifyDate, DateTime pRemoteModifyDate)
            : base(pPath, pNodeType, SyncError.Conflict, PathOrigin.Client, pMaxRetries, pSyncProblemSolutionFactory)
        {
            LocalEventType = pLocalEventType;
            RemoteEventType = pRemoteEventType;
            LocalSize = pLocalSize;
            RemoteSize = pRemoteSize;
            LocalModifyDate = pLocalModifyDate;
            RemoteModifyDate = pRemoteModifyDate;
        }
    }
}
