/*
 * Collection contract for sync instances: add, remove by sync ID with optional cancel, look up by
 * task GUID or workspace name, and clear.
 */
using SoldeLor.Syncing;
using System;
using System.Collections.Generic;

namespace SoldeLor.Syncing.Syncing
{
    public interface ISyncList
    {
        void Add(ISync pSync);
        void Remove(string pSyncID, bool pCancel = false);

        ISync Get(Guid pTaskID);

        List<ISync> Get(string pWorkspaceName);

        void Clear();
    }
}
