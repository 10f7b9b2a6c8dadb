/*
 * Decides whether a workspace must run a full sync, returning the answer with a reason. A
 * workspace not yet marked Imported needs one until a last-full-sync stamp later than
 * DateTime.MinValue is stored. Once such a stamp is seen, Imported is set to True, so later calls
 * return false without reading the stamp.
 */
using SoldeLor.DB;
using System;
using SoldeLor.DB.Models;

namespace SoldeLor.Client.Syncing
{
    public class SyncDecider
    {
        public Tuple<bool, string> FullSyncRequired(string pWorkspaceName)
        {
            var clientReplicaSettings = new ClientReplicaSettings(pWorkspaceName);

            var imported = clientReplicaSettings.GetByName("Imported");

            if (imported == null || !bool.Parse(imported.Value))
            {
                var ws = new ClientReplicaSettings(pWorkspaceName);
                var lastFullSyncDstamp = ws.GetByName("LastFullSyncDstamp");

                if (lastFullSyncDstamp == null || DateTime.Parse(lastFullSyncDstamp.Value) == DateTime.MinValue)
                {
                    return new Tuple<bool, string>(true, "This import has not fully synced yet");

                }
                else
                {
                    clientReplicaSettings.SetByName("Imported", bool.TrueString);
                }
            }

            return new Tuple<bool, string>(false, "Has been imported before, no full sync required");
        }
    }
}
