using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SoldeLor.Syncing.Syncing;
using Utils;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Represents a sync manager
    /// Implements the Singleton<SyncManager> class
    /// </summary>
    public class SyncManager : Singleton<SyncManager>
    {
        private SyncManager()
        {

        }

        //List with the syncs
        private static readonly ConcurrentDictionary<string, ISync> _dicSyncs = new ConcurrentDictionary<string, ISync>();
        private ISyncList syncList;

        /// <summary>
        /// Initialize the synclist
        /// </summary>
        /// <param name="syncList"></param>
        public void Initialize(ISyncList syncList)
        {
            this.syncList = syncList;
        }

        /// <summary>
        /// Add sync to dictionary
        /// </summary>
        public void Add(ISync pSync)
        {
            // Every operation delegates to the list passed to Initialize.
            syncList.Add(pSync);
        }

        /// <summary>
        /// Remove sync from dictionary
        /// </summary>
        public void Remove(string pSyncID, bool pCancel = false)
        {
            syncList.Remove(pSyncID, pCancel);
        }

        /// <summary>
        /// Get a sync
        /// </summary>
        public ISync Get(Guid pTaskID)
        {
            return syncList.Get(pTaskID);
        }

        public List<ISync> Get(string pWorkspaceName)
        {
            return syncList.Get(pWorkspaceName);

        }

        public void Clear()
        {
            syncList.Clear();
        }
    }
}
