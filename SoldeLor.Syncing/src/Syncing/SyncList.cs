/*
 * Keeps the active syncs in a dictionary keyed by SyncID, and watches each sync's client for
 * disconnection. Every read and write except Clear is done under a lock on the dictionary. Add
 * keeps at most one sync per workspace and client location and subscribes to the sync's
 * Disconnected event. Remove and the disconnect handler unsubscribe again. The disconnect handler
 * also cancels the sync and passes it to the subclass's HandleDisconnect.
 */
using Messaging.Client;
using SoldeLor.Replica;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SoldeLor.Syncing.Syncing
{
    public abstract class SyncList:ISyncList
    {
        private readonly ConcurrentDictionary<string, ISync> _dicSyncs = new ConcurrentDictionary<string, ISync>();

        /// <summary>
        /// Add sync to dictionary
        /// </summary>
        public void Add(ISync pSync)
        {
            // Remove takes the same lock again from inside this block. Monitor locks are
            // re-entrant, so this does not deadlock.
            lock (_dicSyncs)
            {
                // Only one sync is kept per workspace and client location; older ones are dropped
                // before the new one is added. Remove unsubscribes them from Disconnected and does not
                // cancel them.
                foreach (var syncsToRemove in _dicSyncs.Where(s => s.Value.LocalReplica.WorkspaceName == pSync.LocalReplica.WorkspaceName && s.Value.Client.ClientInfo.LocationID == pSync.Client.ClientInfo.LocationID).ToList())
                {
                    Remove(syncsToRemove.Key);
                }

                //If sync already exists, remove it first
                Remove(pSync.SyncID);

                //Add sync to dictionary
                _dicSyncs.TryAdd(pSync.SyncID, pSync);

                // The handler is attached only after the new entry is stored, so a disconnect can
                // always find the sync in the dictionary.
                if (_dicSyncs.TryGetValue(pSync.SyncID, out ISync syncFinal)) { syncFinal.Client.Disconnected += Client_Disconnected; }
            }
        }


        /// <summary>
        /// Clear neither takes the lock nor detaches Disconnected handlers from the syncs it drops.
        /// </summary>
        public void Clear() => _dicSyncs.Clear();

        protected virtual void Client_Disconnected(ISyncClient pClient)
        {
            lock (_dicSyncs)
            {
                // When no sync matches, FirstOrDefault returns a default pair whose Key is null,
                // and the handler does nothing. When several match, only the first is handled.
                var syncEntry = _dicSyncs.Where(s => s.Value.Client.ID == pClient.ID).FirstOrDefault();
                if (syncEntry.Key != null)
                {
                    if (_dicSyncs.ContainsKey(syncEntry.Key))
                    {
                        if (_dicSyncs.TryGetValue(syncEntry.Key, out ISync iSync))
                        {
                            iSync.Cancel();
                            iSync.Client.Disconnected -= Client_Disconnected;
                            // HandleDisconnect is called only for SyncClient clients. Other client
                            // types are still cancelled, unsubscribed and removed.
                            if (pClient is SyncClient) { HandleDisconnect(iSync); }
                        }
                        _dicSyncs.TryRemove(syncEntry.Key, out ISync _);
                    }
                } 
            }
        }

        protected abstract void HandleDisconnect(ISync sync);


    

        /// <summary>
        /// Get a sync
        /// </summary>
        public ISync Get(Guid pTaskID)
        {
            lock (_dicSyncs)
            {
                // The lookup uses Guid.ToString(), which gives the hyphenated lowercase form. A
                // sync is found only if its SyncID was stored in that exact form.
                if (_dicSyncs.ContainsKey(pTaskID.ToString()))
                {
                    if (_dicSyncs.TryGetValue(pTaskID.ToString(), out ISync sync)) { return sync; }
                    return null;
                }
                return null;

            }
        }

        public List<ISync> Get(string pWorkspaceName)
        {
            lock (_dicSyncs) { return _dicSyncs.Where(s => s.Value.LocalReplica.WorkspaceName == pWorkspaceName).Select(s => s.Value).ToList(); }
        }
        /// <summary>
        /// Remove sync from dictionary
        /// </summary>
        public void Remove(string pSyncID, bool pCancel = false)
        {
            lock (_dicSyncs)
            {
                if (_dicSyncs.ContainsKey(pSyncID))
                {
                    // The handler is detached before any cancellation, so a disconnect raised
                    // during Cancel does not call back into this list for this sync.
                    if (_dicSyncs.TryGetValue(pSyncID, out ISync syncFinal)) { syncFinal.Client.Disconnected -= Client_Disconnected; if (pCancel) { syncFinal.Cancel(); } }
                    _dicSyncs.TryRemove(pSyncID, out ISync _);
                }
            }

        }
    }
}
