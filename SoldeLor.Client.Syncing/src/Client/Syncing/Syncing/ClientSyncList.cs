/*
 * Client sync list whose only change from the shared SyncList is that, on disconnect, it disposes
 * the sync's remote replica.
 */
using SoldeLor.Utils;
using SoldeLor.Client.Syncing;
using Logging;
using SoldeLor.DB;
using SoldeLor.DB.UnitOfWork;
using Client.Problems;
using Problems.Sync;
using SoldeLor.Syncing;
using Client.Problems.Sync;

namespace SoldeLor.Client.Syncing.Syncing
{
    public class ClientSyncList : SoldeLor.Syncing.Syncing.SyncList, SoldeLor.Syncing.Syncing.ISyncList
    {
        protected override void HandleDisconnect(ISync sync)
        {
            sync.RemoteReplica.Dispose();
        }
    }
}
