using SoldeLor.Replica;
using Messaging.Client;
using System.Threading;

namespace SoldeLor.Syncing
{
    public interface ISync
    {
        /// <summary>
        /// The ID of this task.
        /// </summary>
        string SyncID { get; }

        /// <summary>
        /// The local replica to synchronize.
        /// </summary>
        ILocalReplica LocalReplica { get; }

        /// <summary>
        /// The remote replica that was selected.
        /// </summary>
        IRemoteReplica RemoteReplica { get; }

        /// <summary>
        /// Communication client for sending request.
        /// </summary>
        ISyncClient Client { get; }

        /// <summary>
        /// Token tied to this sync; Cancel is expected to signal it.
        /// </summary>
        CancellationToken CancellationToken { get; }

        void Cancel();
        /// <summary>
        /// Declared here without IDisposable, so callers must call it directly.
        /// </summary>
        void Dispose();
    }
}
