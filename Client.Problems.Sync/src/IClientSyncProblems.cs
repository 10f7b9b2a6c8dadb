/*
 * A collection of client sync problems with one extra call that records a conflict for a path from
 * its local and remote event type, size and modify date.
 */
using IO;
using IO.Path;
using Problems.Sync;
using SoldeLor.DB;
using System;

namespace Client.Problems.Sync {

    public interface IClientSyncProblems : ISyncProblems<IClientSyncProblem> {
        bool AddConflictSyncProblem(IPath pPath, NodeType pNodeType, EventType pLocalEventType, EventType pRemoteEventType, long pLocalSize, long pRemoteSize, DateTime pLocalModifyDate, DateTime pRemoteModifyDate);
    }
}
