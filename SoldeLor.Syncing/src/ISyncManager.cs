using System;
using System.Collections.Generic;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Manages synchronization tasks for all replicas.
    /// </summary>
    public interface ISyncManager
    {
        /// <summary>
        /// Adds a synchronization task to the manager.
        /// </summary>
        void Add(ISync pSync);

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets the synchronization instace with a specific Task ID.
        /// </summary>
        ISync Get(Guid pTaskID);

        /// <summary>
        /// Returns every sync registered for the workspace.
        /// </summary>
        List<ISync> Get(string pWorkspaceName);

        /// <summary>
        /// Removes a synchronization instance for a specific replica.
        /// </summary>
        void Remove(string pSyncID, bool pCancel = false);
    }
}
