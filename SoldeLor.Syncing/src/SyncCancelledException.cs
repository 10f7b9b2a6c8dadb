/*
 * Exception naming, by id, the sync that was cancelled; the id is publicly settable.
 */
using System;

namespace SoldeLor.Syncing
{
    public class SyncCancelledException : Exception
    {
        public Guid SyncID { get; set; }

        public SyncCancelledException(Guid pSyncID, string pMessage) : base(pMessage)
        {
            SyncID = pSyncID;
        }
    }
}
