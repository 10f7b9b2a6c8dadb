/*
 * Owns the service's sync scheduler and cancels all of its jobs on Stop or on critical
 * cancellation, logging any failure to the application log.
 */
using System;
using Logging;
using Logging.Targets;
using SoldeLor.Cancellation;
using SoldeLor.Syncing.Scheduling;
using SoldeLor.Client.Syncing;
using Connection.Workspace.Manager;

namespace SoldeLor.Syncing.Service
{
	public class ServiceSyncer : CriticalCancelation, IServiceSyncer
	{
		private bool disposed;
		private readonly ILog _applicationLog;
		private readonly IWorkspaceConnectionManager _workspaceConnectionManager;
		public ISyncScheduler<IClientSyncInfo> SyncScheduler { get; set; }

		~ServiceSyncer()
		{
			Dispose(false);
		}

		public ServiceSyncer(ILog applicationLog, IWorkspaceConnectionManager pWorkspaceConnectionManager)
		{
			// The scheduler logs through the named application loggers, while errors from
			// cancelling go to the applicationLog argument.
			var applicationLoggers = LogManager.GetNamedLoggers(LogTargets.ApplicationLog);
			_applicationLog = applicationLog;
			_workspaceConnectionManager = pWorkspaceConnectionManager ?? throw new ArgumentNullException("pWorkspaceConnectionManager");
			SyncScheduler = new ServiceSyncScheduler(applicationLoggers, _workspaceConnectionManager);
		}

		public void Stop()
		{
			try
			{
				SyncScheduler.CancelAll("Service syncer", "Stop");
			}
			catch (Exception e)
			{
				_applicationLog.Error("Sync scheduler could not cancel aal syncs", e);
			}
		}

		protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
		{
			try
			{
				SyncScheduler.CancelAll(info.Caller, info.Reason);
			}
			catch (Exception e)
			{
				_applicationLog.Error("Sync scheduler could not cancel aal syncs", e);
			}

			// Cancellation is confirmed even when cancelling the jobs failed.
			confirmCancel.Confirm();
		}

		protected override void Dispose(bool disposing)
		{
			// The flag lets repeated Dispose calls, including the one from the finalizer, reach
			// the base class only once.
			if (disposed) return;
			disposed = true;

			base.Dispose(disposing);
		}
	}
}
