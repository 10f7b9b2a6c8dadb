/*
 * A cancellable sync job for a named workspace, with a Busy flag, Start, and Started and Finished
 * events.
 */
using SoldeLor.Cancellation;
using System;

namespace SoldeLor.Syncing
{
    public interface ISyncJob : ICancellableByToken
    {
        string WorkspaceName { get; }
        bool Busy { get; }

        void Start();

        event EventHandler<SyncEventArgs> Started;
        event EventHandler<SyncEventArgs> Finished;
    }
}
