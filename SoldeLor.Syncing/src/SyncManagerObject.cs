using System;
using System.Collections.Generic;
using Utils;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Instance wrapper over the SyncManager singleton, so the manager can be used through the
    /// ISyncManager interface.
    /// </summary>
    public class SyncManagerObject : ISyncManager
    {

        /// <summary>
        /// Add sync to dictionary
        /// </summary>
        public void Add(ISync pSync) => Singleton<SyncManager>.Instance.Add(pSync);

        /// <summary>
        /// Remove sync from dictionary
        /// </summary>
        public void Remove(string pSyncID, bool pCancel = false) => Singleton<SyncManager>.Instance.Remove(pSyncID, pCancel);

        /// <summary>
        /// Get a sync
        /// </summary>
        public ISync Get(Guid pTaskID) => Singleton<SyncManager>.Instance.Get(pTaskID);

        public List<ISync> Get(string pWorkspaceName) => Singleton<SyncManager>.Instance.Get(pWorkspaceName);


        public void Clear() => Singleton<SyncManager>.Instance.Clear();
    }
}
