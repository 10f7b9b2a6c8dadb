/*
 * Contract for a cancellable service syncer with a replaceable scheduler and a Stop call.
 */
using SoldeLor.Cancellation;
using SoldeLor.Syncing.Scheduling;
using SoldeLor.Client.Syncing;

namespace SoldeLor.Syncing.Service
{
	public interface IServiceSyncer : ICriticalCancelation
	{
		ISyncScheduler<IClientSyncInfo> SyncScheduler { get; set; }

		void Stop();
	}
}
