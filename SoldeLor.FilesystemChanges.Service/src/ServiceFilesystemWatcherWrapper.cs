/*
 * Reacts to filesystem change batches by filtering them, indexing the survivors into the local
 * replica and raising a sync request only when that indexing reports it succeeded, while still
 * forwarding every active batch to path-change listeners.
 */
using Logging;
using SoldeLor.Cancellation;
using SoldeLor.Client.Replica;
using SoldeLor.FilesystemChanges.Windows;
using SoldeLor.Replica;
using IO.filesystem.Watcher;
using System;

namespace SoldeLor.FilesystemChanges.Service
{
    public class ServiceFilesystemWatcherWrapper : WindowsFileSystemWatcherWrapper
    {
        static private readonly ILog log = LogManager.GetClassLogger(typeof(ServiceFilesystemWatcherWrapper));
        
        public ServiceFilesystemWatcherWrapper(IClientLocalReplica pLocalReplica, double pDelayInSeconds): base(pLocalReplica, pDelayInSeconds) { }
        public ServiceFilesystemWatcherWrapper(IClientLocalReplica pLocalReplica, double pDelayInSeconds, int pBuffer) : base(pLocalReplica, pDelayInSeconds, pBuffer) { }
        
        ~ServiceFilesystemWatcherWrapper()
        {
            this.Dispose(false);
        }

        protected override void OnPathsChanged(Object o, FSChangeEventArgs e)
        {
            // Batches arriving while the status is not active are dropped entirely, with no
            // indexing and no notification.
            if (Status == CancellationState.active)
            {
                var filteredEvents = _localReplica.PathFilter.FilterBySystemIgnores(EventConverter.Convert(e.Changes));
                if (filteredEvents.Count > 0)
                {
                    if (_localReplica.IndexReplicaEvents(filteredEvents))
                    {
                        InvokeSyncRequired();
                    }
                }
                // Listeners get the unfiltered event even when every change was filtered out.
                InvokeNotifyPathsChanged(e);
            }
        }

        private bool disposed = false;
        /// <summary>
        /// The flag stops a second call, such as an explicit dispose followed by the finalizer,
        /// from reaching the base dispose again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            base.Dispose(disposing);
        }
    }
}
