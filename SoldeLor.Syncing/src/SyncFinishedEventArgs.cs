/*
 * Event data for a finished sync. It adds the sync result to the workspace name, and both are set
 * once in the constructor.
 */
namespace SoldeLor.Syncing
{
    public class SyncFinishedEventArgs : SyncEventArgs
    {
        public SyncResult SyncResult { get; private set; }

        public SyncFinishedEventArgs(string pWorkspaceName, SyncResult pSyncResult) : base(pWorkspaceName )
        {
            this.SyncResult = pSyncResult;
        }
    }
}
