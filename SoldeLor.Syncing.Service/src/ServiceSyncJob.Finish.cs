using System;
using System.Linq;
using Client.Problems.Sync;

namespace SoldeLor.Syncing.Service
{
	public partial class ServiceSyncJob
	{
		private const double SyncReportTimeoutInSeconds = 30;

		/// <summary>
		/// Ends every job: the result and the problems go to the server as a sync report (its
		/// answer says when the workspace was last updated there, which is stored), the problems
		/// are solved where they can be, a successful full sync is recorded, and Finished lets the scheduler start the next job of the
		/// workspace.
		/// </summary>
		private void FinishSync()
		{
			try
			{
				ReportSync();
				SolveSyncProblems();
				// SyncDecider asks for the next full sync counting from the last one done.
				if (_syncType == SyncType.FullSync && _syncResult == SyncResult.Success)
				{
					new SoldeLor.Client.ClientReplicaSettings(WorkspaceName).SetByName("LastFullSyncDstamp", DateTime.Now.ToString("o"));
					// The pending mark DetermineSyncType set is done with.
					SetWorkspaceFullSyncStatus(global::DB.Client.FullSyncStatus.NotRequired);
				}
			}
			catch (Exception ex)
			{
				_syncLog?.Error("Finishing sync for vault [" + WorkspaceName + ", " + WorkspaceLabel + "] failed", ex);
			}
			finally
			{
				Finished?.Invoke(this, new SyncEventArgs(WorkspaceName));
			}
		}

		/// <summary>
		/// Without a connection there is no one to report to.
		/// </summary>
		private void ReportSync()
		{
			if (_persistentConnection == null || !_persistentConnection.IsConnected)
			{
				return;
			}

			var problems = _syncProblems.GetAll().Select(p => p.GetMessagingSyncProblem()).ToList();
			var report = new SoldeLor.Messaging.Messages.Request.SyncReport(Guid.NewGuid(), WorkspaceName, _syncResult == SyncResult.Success, _syncResult, _syncType, problems);
			try
			{
				var response = _persistentConnection.Send(report, SyncReportTimeoutInSeconds).Result as SoldeLor.Messaging.Messages.Response.SyncReport;
				_syncLog?.Info("Sync report for vault [" + WorkspaceName + "] sent: " + response?.Status);
				if (response != null && response.Status == global::Messaging.Enum.ResponseCode.OK)
				{
					SetWorkspaceLastUpdateDstamp(response.SecondsSinceLastUpdate);
				}
			}
			catch (Exception ex)
			{
				_syncLog?.Error("Sync report for vault [" + WorkspaceName + "] failed", ex);
				if (_syncResult == SyncResult.Success)
				{
					_syncResult = SyncResult.SyncReportFailed;
				}
			}
		}
	}
}
