/*
 * A conflict sync problem that holds the local and remote event type, size and modify date of the
 * conflicting path side by side.
 */
using Problems.Sync;
using SoldeLor.DB;
using System;

namespace Client.Problems.Sync {

    public interface IConflictSyncProblem : IClientSyncProblem {

        EventType LocalEventType { get; }

        EventType RemoteEventType { get; }

        long LocalSize { get; }

        long RemoteSize { get; }

        DateTime LocalModifyDate { get; }

        DateTime RemoteModifyDate { get; }
    }
}
