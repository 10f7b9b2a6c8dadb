/*
 * Scheduler for service syncs that builds each ServiceSyncJob with the shared workspace connection
 * manager and routes the job's Finished event back to the base scheduler's handler.
 */
using System;
using Logging;
using SoldeLor.Client.Syncing;
using SoldeLor.Syncing.Scheduling;

using Connection.Workspace.Manager;

namespace SoldeLor.Syncing.Service
{
	public class ServiceSyncScheduler : SyncScheduler<IClientSyncInfo>
	{
		private readonly IWorkspaceConnectionManager _workspaceConnectionManager;
		internal ServiceSyncScheduler(LogGroup logger, IWorkspaceConnectionManager workspaceConnectionManager) : base(logger)
		{
			_workspaceConnectionManager = workspaceConnectionManager;
			// The null check runs only after the base constructor has already received the logger.
			if (logger == null)
				throw new ArgumentNullException("pLogger");
		}

		protected override ISyncJob CreateSyncJob(IClientSyncInfo syncInfo)
		{
			var sync = new ServiceSyncJob(syncInfo, _workspaceConnectionManager);
			sync.Finished += (o, e) => { SyncJob_Finished(o, e); };
			return sync;
		}
	}
}
