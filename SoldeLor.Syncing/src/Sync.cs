/*
 * Bundles one sync's id, client and two replicas with a cancellation source owned by this object.
 * When setCancelation is true, both replicas get its token, so Cancel reaches them.
 */
using Messaging.Client;
using Messaging.Server;
using SoldeLor.Replica;
using System;
using System.Threading;

namespace SoldeLor.Syncing
{
    public class Sync : IDisposable, ISync
    {
        private readonly CancellationTokenSource _CancellationTokenSource = new CancellationTokenSource();
        public string SyncID { get; private set; } = null;
        public ISyncClient Client { get; private set; } = null;
        public ILocalReplica LocalReplica { get; private set; }
        public IRemoteReplica RemoteReplica { get; private set; }
        /// <summary>
        /// Each read returns the source's token, and every token read from it is cancelled together
        /// by Cancel.
        /// </summary>
        public CancellationToken CancellationToken { get { return _CancellationTokenSource.Token; } }
        private bool _Disposed = false;

        public Sync(string pSyncID, ISyncClient pClient, ILocalReplica pLocalReplica, IRemoteReplica pRemoteReplica, bool setCancelation)
        {
            SyncID = pSyncID;
            Client = pClient;
            LocalReplica = pLocalReplica;
            RemoteReplica = pRemoteReplica;
            if (setCancelation)
            {
                LocalReplica.SyncCancellationToken = CancellationToken;
                RemoteReplica.SyncCancellationToken = CancellationToken;
            }
        }

        /// <summary>
        /// Cancel after Dispose throws ObjectDisposedException from the CancellationTokenSource, so
        /// cancel before disposing.
        /// </summary>
        public void Cancel()
        {
            _CancellationTokenSource.Cancel();
        }

        /// <summary>
        /// The _Disposed flag makes repeated calls do nothing; the token source is disposed only
        /// when called with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_Disposed)
            {
                return;
            }

            _Disposed = true;

            if (disposing)
            {
                _CancellationTokenSource.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
