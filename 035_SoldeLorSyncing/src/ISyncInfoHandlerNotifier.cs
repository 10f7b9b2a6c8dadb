using System;

namespace SoldeLor.Syncing
{
    public interface ISyncInfoHandlerNotifier
    {
        void UpdateEta(TimeSpan eta);
        /// <summary>
        /// Takes a TimeSpan, the same as UpdateEta.
        /// </summary>
        void UpdateSyncState(TimeSpan eta);
    }
}
