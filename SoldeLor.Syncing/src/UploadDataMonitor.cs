/*
 * Data monitor for uploads. When stopped, it runs the base stop first and then passes itself to
 * DataUploadDownloadManager.ProcessMonitorData.
 */
using System;
using SoldeLor;
using CancelId = System.Guid;

namespace SoldeLor.Syncing
{
    public class UploadDataMonitor : DataMonitor, IUploadDataMonitor
    {
        public UploadDataMonitor(Guid pSyncId, long pBytesToTransfer) : base(pSyncId, pBytesToTransfer)
        {
        }

        public override void Stop()
        {
            base.Stop();
            DataUploadDownloadManager.Instance.ProcessMonitorData(this);
        }
    }
}
