/*
 * Contract for comparing replica state under a path, either as new changes only or as a full
 * recursive state, with cancellation and disposal.
 */
using System;
using SoldeLor.Event;
using IO.Path;
using SoldeLor.Replica;
using System.Collections.Generic;
using SoldeLor.Cancellation;

namespace SoldeLor.Client.Syncing
{
    public interface IReplicaComparer : ICancellableByToken, ICancellable, IDisposable, ITokenCancelled
    {

        List<ICompareEvent> FindNewChanges(IPath path);
        List<ICompareEvent> RecursiveState(IPath path);
    }
}
