/*
 * Carries a sync's state and a mutable Eta that internal code updates in place. Public readers get
 * a fresh ReadonlyEta snapshot on each read of Eta.
 */
using System;

namespace SoldeLor.Syncing
{
    public class SyncInfo
    {
        private const string naEtaValue = "N/A";

        internal Eta eta;

        public bool IsSyncing { get { return SyncState == SyncState.Syncing; } }

        public SyncState SyncState { get; internal set; }

        internal SyncInfo(Eta eta)
        {
            this.eta = eta;
        }

        internal void UpdateEta(TimeSpan eta, double progression)
        {
            // Writes into the shared Eta object, so snapshots taken earlier keep their old values.
            this.eta.TimeSpan = eta;
            this.eta.Progression = progression;
        }

        internal void UpdateSyncStatus(SyncState state)
        {
            this.SyncState = state;
        }

        public ReadonlyEta Eta
        {
            get
            {
                return eta.GetReadOnly();
            }
        }
    }
}
