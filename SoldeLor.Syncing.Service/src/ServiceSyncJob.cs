/*
 * Runs one sync pass for a single workspace, between its local replica and a remote replica built
 * over the workspace's existing connection. Start marks the job busy and, on a background task,
 * indexes the vault when needed, asks both replicas for permission, picks a full or path sync,
 * gathers, orders and filters compare events, and hands them to an EventHandlerExecutor. The
 * executor's callbacks update the status of replica events and record sync problems. The outcome
 * builds up in _syncResult, which each stage may overwrite, and FinishSync runs afterwards
 * whatever happened. The job's cancellation token is shared by both replicas and every comparison
 * component.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Client.Problems.Sync;
using Connection;
using Connection.Workspace.Manager;
using DB.Client;
using DB.Client.UoW;
using IO.Path;
using Logging;
using Logging.Targets;
using Messaging.Client;
using Problems.Sync;
using SoldeLor.Cancellation;
using SoldeLor.Client.Replica;
using SoldeLor.Client.Syncing;
using SoldeLor.Event;
using SoldeLor.Replica;
using SoldeLor.Syncing.Filtering;
using SoldeLor.Utilities;
using SoldeLor.Utils.Loading;
using Utils.Helpers;

namespace SoldeLor.Syncing.Service
{
	/// <summary>
	/// The service sync job.
	/// </summary>
	[SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "<Pending>")]
	public partial class ServiceSyncJob : CancellableByToken, ISyncJob
	{
		private readonly IClientLocalReplica _localReplica;
		private readonly IClientRemoteReplica _remoteReplica;
		/// <summary>
		/// Set to true synchronously in Start and cleared only after FinishSync returns or throws.
		/// </summary>
		private bool _busy;
		private DateTime _startTime;
		private readonly LogGroup _logger;
		private readonly ILog _syncLog;
		/// <summary>
		/// Starts at the enum default and is overwritten by later stages; EndSyncingPath does not
		/// replace PathsSkipped or Cancelled.
		/// </summary>
		private SyncResult _syncResult;
		/// <summary>
		/// Set only in Sync, after permission is granted; CompareAndOrderEvents and GetExecutor
		/// read it.
		/// </summary>
		private SyncType _syncType;
		/// <summary>
		/// Null when the workspace had no existing connection.
		/// </summary>
		private readonly ISyncClient _persistentConnection;
		/// <summary>
		/// Rooted at the local replica's root and shared by the replica comparer and the executor.
		/// </summary>
		private readonly ISyncNodeCache _nodeCache;
		private readonly ISyncProblems<IClientSyncProblem> _syncProblems;
		private readonly IWorkspaceConnectionManager _workspaceConnectionManager;

		/// <summary>
		/// Gets the name of the workspace.
		/// The name of the workspace for which this syncer is intented.
		/// </summary>
		public string WorkspaceName { get; private set; }

		/// <summary>
		/// Gets the label of the workspace.
		/// The label of the workspace for which this syncer is intented.
		/// </summary>
		public string WorkspaceLabel { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="ServiceSyncJob"/> is busy.
		/// </summary>
		/// <value><c>true</c> if busy; otherwise, <c>false</c>.</value>
		public bool Busy => _busy;

		/// <summary>
		/// Occurs when started.
		/// </summary>
		public event EventHandler<SyncEventArgs> Started;

		/// <summary>
		/// Occurs when finished.
		/// </summary>
		public event EventHandler<SyncEventArgs> Finished;

		/// <summary>
		/// Gets the unique identifier.
		/// </summary>
		/// <value>The unique identifier.</value>
		public Guid UniqueId { get; private set; } = Guid.NewGuid();

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceSyncJob"/> class.
		/// </summary>
		internal ServiceSyncJob(IClientSyncInfo pSyncInfo, IWorkspaceConnectionManager pWorkspaceConnectionManager)
		{
			WorkspaceName = pSyncInfo.WorkspaceName;
			WorkspaceLabel = pSyncInfo.WorkspaceLabel;
			_syncProblems = pSyncInfo.SyncProblems;
			_logger = pSyncInfo.Logs;
			_workspaceConnectionManager = pWorkspaceConnectionManager;
			_localReplica = pSyncInfo.LocalReplica;
			_localReplica.SetSyncId(this);
			// _loadableLocalReplica stays null when the replica does not implement ILoadable, and
			// FullIndexVaultWhenNeeded then skips its loaded check.
			if (_localReplica != null && _localReplica is ILoadable)
			{
				_loadableLocalReplica = _localReplica as ILoadable;
			}
			
			// Without a log group _syncLog stays null, which is why every log call in this class
			// uses the null-conditional operator.
			if (_logger != null)
			{
				_syncLog = _logger.GetLogFromRegex(LogTargets.AllSyncLogTag);
			}
			ISyncClient persistentConnection = null;
			try
			{
				persistentConnection = _workspaceConnectionManager.GetExistingConnectionForWorkspace(pSyncInfo.WorkspaceName);
			}
			catch (ConnectionNotFoundProviderException) { }
			_remoteReplica = new ClientRemoteReplica(persistentConnection, _localReplica, pSyncInfo.WorkspaceName);

			// Both replicas receive this job's token, so cancelling the job reaches their work.
			_localReplica.SyncCancellationToken = GetToken();
			_remoteReplica.SyncCancellationToken = GetToken();

			_nodeCache = new SyncNodeCache(_localReplica.Root.Root);
			_persistentConnection = persistentConnection;
		}

		/// <summary>
		/// Starts syncing the vault described in the pSyncInfo
		/// </summary>
		public void Start()
		{
			// Busy and the start time are set before the task starts, so a caller sees Busy as
			// true once Start returns; the elapsed time printed in Sync is measured from here and
			// includes indexing.
			_busy = true;
			_startTime = DateTime.Now;

			System.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					FullIndexVaultWhenNeeded();
					Sync();
				}
				catch (Exception ex)
				{
					_syncLog
						?.Error("Sync for vault [" + WorkspaceName + ", " + WorkspaceLabel + "] failed because of unhandled exception:", ex);
					// Only exceptions that escape indexing or Sync reach here, and Sync catches
					// most of its own, so FatalError marks the remaining cases.
					_syncResult = SyncResult.FatalError;
				}

				// FinishSync runs after both success and failure. _busy is cleared in finally even
				// if it throws, and such an exception is not observed by any caller because the
				// task is not kept.
				try
				{
					FinishSync();
				}
				finally
				{
					_busy = false;
				}
			});
		}

		private readonly ILoadable _loadableLocalReplica;
		private void Sync()
		{
			// Started is raised before permission is asked, so listeners also get it for runs that
			// end at once with NoConnection or a denial.
			Started?.Invoke(this, new SyncEventArgs(WorkspaceName));

			Tuple<bool, string> syncRequestResult = null;
			
			try
			{
				syncRequestResult = SyncRequest();
				if (!syncRequestResult.Item1)
				{
					// When either replica denies the sync, indexing is tried once more before the
					// method returns below.
					FullIndexVaultWhenNeeded();
				}
			}
			catch (Exception e)
			{
				var message = e.InnerException != null ? e.InnerException.Message : e.Message;
				_syncLog
					?.Info("SyncRequest failed for vault [" + WorkspaceName + ", " + WorkspaceLabel + "], unable to sync: " + message);
				// Any exception from the permission request is reported as NoConnection, whatever
				// its cause.
				_syncResult = SyncResult.NoConnection;
				return;
			}
			// Also catches a denial from SyncRequest; the result it already set (SyncNotAllowedByLocal or
			// SyncNotAllowedByRemote) is kept.
			if (syncRequestResult == null || !syncRequestResult.Item1)
			{
				_syncLog
					?.Info("Sync for vault [" + WorkspaceName + ", " + WorkspaceLabel + "] is not allowed, terminating sync.");
				if (syncRequestResult == null) { _syncResult = SyncResult.NoConnection; }
				return;
			}

			// The combined message returned by SyncRequest serves as the sync id, both when
			// registering the Sync and when removing it.
			var syncId = syncRequestResult.Item2;

			try
			{
				var sync = new Sync(syncRequestResult.Item2, _persistentConnection, _localReplica, _remoteReplica, false);
				// The Sync stays registered with SyncManager only while events are compared and
				// handled; the finally block removes it even after an exception.
				SyncManager.Instance.Add(sync);
				_syncType = DetermineSyncType();
				_syncLog?.Info("Comparing and ordering events..");

				var events = CompareAndOrderEvents();
				var executor = GetExecutor();
				executor.AddEvents(events);
				// Blocks until no handler is queued or running, or until the job is cancelled.
				ExecuteHandlers(executor);
			}
			catch (Exception ex)
			{
				// Any failure here, cancellation included, is reported as ComparisonFailed and
				// replaces any earlier result.
				_syncResult = SyncResult.ComparisonFailed;
				_syncLog?.Error("An error occurred comparing and ordering events", ex);
			}
			finally
			{
				SyncManager.Instance.Remove(syncId, false);
			}

			// Example: 1 h 2 min 3 s prints 01:02:03. TimeSpan.Hours runs from 0 to 23, so whole
			// days are dropped from the output.
			var timeSpan = DateTime.Now - _startTime;

			Console.WriteLine("Sync for vault [" + WorkspaceName + ", " + WorkspaceLabel + "] finished in " +
			                  timeSpan.Hours.ToString().PadLeft(2, '0') + ":" +
			                  timeSpan.Minutes.ToString().PadLeft(2, '0') + ":" +
			                  timeSpan.Seconds.ToString().PadLeft(2, '0'));
			Console.WriteLine("Sync for vault [" + WorkspaceName + ", " + WorkspaceLabel + "] ended with sync result: " + _syncResult.ToString());
		}

		private Tuple<bool, string> SyncRequest()
		{
			// The remote replica is asked only when the local one allows; a local denial returns
			// its own flag and message unchanged.
			var localResult = _localReplica.SyncRequest();
			if (!localResult.Item1)
			{
				_syncResult = SyncResult.SyncNotAllowedByLocal;
				_syncLog?.Info("Sync not allowed by Local Replica: " + localResult.Item2);
				return new Tuple<bool, string>(localResult.Item1, localResult.Item2);
			}
			var remoteResult = _remoteReplica.SyncRequest();
			if (!remoteResult.Item1)
			{
				_syncResult = SyncResult.SyncNotAllowedByRemote;
				_syncLog?.Info("Sync not allowed by Remote Replica: " + remoteResult.Item2);
			}

			// Messages are joined with " & " unless the local one is empty: local "a" and remote
			// "b" give "a & b", while local "" and remote "b" give "b".
			var message = localResult.Item2;
			if (message == "")
			{
				message = remoteResult.Item2;
			}
			else
			{
				message += " & " + remoteResult.Item2;
			}
			// The sync is allowed only when both replicas agree; a remote denial still returns the
			// joined message.
			return new Tuple<bool, string>(localResult.Item1 && remoteResult.Item1, message);
		}

		private SyncType DetermineSyncType()
		{
			var syncStatus = GetWorkspaceFullSyncStatus();
			Tuple<bool, string> localResult;
			// A client status of Required (set when the workspace opens), ClientIndexed or
			// NoResponse forces a full sync without asking SyncDecider.
			if (syncStatus == FullSyncStatus.Required || syncStatus == FullSyncStatus.ClientIndexed || syncStatus == FullSyncStatus.NoResponse)
			{
				localResult = new Tuple<bool, string>(true, $"FullSyncStatus on client is set to: {syncStatus}");
			}
			else
			{
				localResult = new SyncDecider().FullSyncRequired(WorkspaceName);
			}

			// The remote replica is always asked, even when the local side already requires a full
			// sync; its reason is logged only when the local side does not require one.
			var remoteResult = _remoteReplica.FullSyncRequired();

			if (localResult.Item1)
			{
				_syncLog?.Info("Local full sync required: " + localResult.Item2);
			}
			else if (remoteResult.Item1)
			{
				_syncLog?.Info("Remote full sync required: " + remoteResult.Item2);
			}

			if (localResult.Item1 || remoteResult.Item1)
			{
				// NoResponse is stored before the full sync runs, and since it is one of the
				// statuses checked above, later runs keep choosing full sync until the stored
				// status changes.
				SetWorkspaceFullSyncStatus(FullSyncStatus.NoResponse);
				return SyncType.FullSync;
			}
			return SyncType.PathSync;
		}

		private FullSyncStatus GetWorkspaceFullSyncStatus()
		{
			using (var uowRoaming = new ClientRoamingUnitOfWork())
			{
				// The workspace is looked up by name in the roaming database only to get its ID,
				// which keys its record in the local database; nothing is committed here.
				var roamingWorkspace = uowRoaming.Workspaces.GetByName(WorkspaceName);
				using (var uowLocal = new global::DB.Client.UoW.Local.ClientLocalUnitOfWork())
				{
					var localWorkspace = uowLocal.Workspaces.Get(roamingWorkspace.ID);

					return localWorkspace.GetFullSyncStatus();
				}
			}
		}

		private void SetWorkspaceFullSyncStatus(FullSyncStatus pFullSyncStatus)
		{
			using (var uowRoaming = new ClientRoamingUnitOfWork())
			{
				var roamingWorkspace = uowRoaming.Workspaces.GetByName(WorkspaceName);
				using (var uowLocal = new global::DB.Client.UoW.Local.ClientLocalUnitOfWork())
				{
					var localWorkspace = uowLocal.Workspaces.Get(roamingWorkspace.ID);
					localWorkspace.SetFullSyncStatus(pFullSyncStatus);
					uowLocal.Workspaces.Update(localWorkspace);
					// Complete commits the status change made through the local unit of work.
					uowLocal.Complete();
				}
			}
		}

		private void SetWorkspaceLastUpdateDstamp(double pLastUpdateDstamp)
		{
			using (var uowRoaming = new ClientRoamingUnitOfWork())
			{
				var roamingWorkspace = uowRoaming.Workspaces.GetByName(WorkspaceName);
				using (var uowLocal = new global::DB.Client.UoW.Local.ClientLocalUnitOfWork())
				{
					var localWorkspace = uowLocal.Workspaces.Get(roamingWorkspace.ID);
					// The stored stamp is the current time minus the given seconds, written as
					// Unix time text; for example, 60 stores the time one minute ago.
					var newDateTime = DateTime.Now.AddSeconds(-pLastUpdateDstamp);
					localWorkspace.LastUpdateDstamp = UnixTimeStamp.DateTimeToUnixTime(newDateTime).ToString();
					uowLocal.Workspaces.Update(localWorkspace);
					uowLocal.Complete();
				}
			}
		}

		private List<ICompareEvent> CompareAndOrderEvents()
		{
			IConflictHandler conflictHandler = new ConflictHandler(_syncLog, _localReplica);
			IEventOrderer eventOrderer = new EventOrderer(_syncLog);
			IEventComparer eventComparer = new EventComparer(_syncLog);
			ISyncEventGatherer syncEventGatherer = new SyncEventGatherer(_localReplica, _remoteReplica, _syncLog);
			var replicaComparer = new ReplicaComparer(_localReplica, _remoteReplica, null, _nodeCache, eventComparer, syncEventGatherer, _syncLog);
			var invalidCharactersFilter = new InvalidCharactersFilter(_localReplica.PathFactory);

			var compareEvents = new List<ICompareEvent>();
			// Each component gets the job's token so that cancellation can stop gathering,
			// comparing and sorting.
			eventOrderer.SetToken(GetToken());
			syncEventGatherer.SetToken(GetToken());
			eventComparer.SetToken(GetToken());
			replicaComparer.SetToken(GetToken());

			try
			{
				// A full sync compares the whole state recursively, while a path sync only looks
				// for new changes.
				if (_syncType == SyncType.FullSync)
				{
					compareEvents = replicaComparer.RecursiveState(null);
				}
				else
				{
					compareEvents = replicaComparer.FindNewChanges(null);
				}

				// The steps run in this order: sort, then the replica's path filter, then the
				// invalid-character filter, then removal of SkipProblematicEvents, then conflict
				// handling on what remains.
				eventOrderer.SortEvents(compareEvents, _localReplica.SyncCancellationToken);
				compareEvents = _localReplica.PathFilter.Filter(compareEvents);
				// A name Windows can't hold is not synced; it becomes a sync problem, which
				// SolveSyncProblems renames.
				var invalidCharacters = invalidCharactersFilter.Filter(compareEvents);
				compareEvents = invalidCharacters.RemainingEvents;
				invalidCharacters.FilterCauses.ForEach(c => AddSyncProblem(c.Event, SyncError.Invalid_Characters));

				// Events of type SkipProblematicEvents are dropped without becoming sync problems.
				compareEvents = compareEvents.Where(e => !(e.Event.GetEventType() == DB.EventType.SkipProblematicEvents)).ToList();

				conflictHandler.HandleConflicts(compareEvents, true);

				_syncLog?.Info($"{compareEvents.Count} total change(s) found.");
			}
			catch (Exception e)
			{
				// Cancellation found among the inner exceptions is logged and rethrown without
				// setting _syncResult; the catch in Sync then records ComparisonFailed.
				if (e.HasInnerExceptionOfType<System.Threading.Tasks.TaskCanceledException>(out Exception foundInnerException) ||
				    e.HasInnerExceptionOfType<CancelledReplicaComparerException>(out foundInnerException))
				{
					_syncLog?.Error("Cancelled retrieving events: " + foundInnerException.Message);
					throw;
				}
				// Other errors set ComparisonFailed here before rethrowing, and Sync sets the same
				// value again.
				_syncResult = SyncResult.ComparisonFailed;
				_syncLog?.Error("Fatal error when retrieving events: ", e);
				throw;
			}

			return compareEvents;
		}

		private EventHandlerExecutor GetExecutor()
		{
			// The executor shares the node cache, the job itself and the job's token; IsFullSync
			// follows the type chosen in DetermineSyncType.
			var eventHandlerExecutor = new EventHandlerExecutor(_syncLog, _localReplica, _remoteReplica, _nodeCache, this, GetToken())
			{
				IsFullSync = _syncType == SyncType.FullSync,
				SyncHandlerFactory = SyncHandlerFactory.Instance,
				SyncHandleActionFactory = SyncHandleActionFactory.Instance
			};
			// A failed event becomes a sync problem.
			eventHandlerExecutor.OnFailedPath += (o, e) =>
			{
				_syncLog?.Info($"failed path detected: {e.FailedEvent.Path}");
				AddSyncProblem(e.FailedEvent, e.Error);
			};

			// Each path is marked Syncing in the replica's event store when its handler starts,
			// and EndSyncingPath settles it afterwards.
			eventHandlerExecutor.OnStart += (o, e) => { StartSyncingPath(e.Event.Event); };
			eventHandlerExecutor.OnComplete += EndSyncingPath;

			return eventHandlerExecutor;
		}

		/// <summary>
		/// The problem's origin is Server for remote events and Client for all others.
		/// </summary>
		private void AddSyncProblem(DB.Models.Event pEvent, SyncError pError)
		{
			// The event's relative path is turned into a path object by the local replica's
			// factory before the problem is recorded.
			var path = _localReplica.PathFactory.CreateFromRelativePath(pEvent.Path);
			var pathOrigin = pEvent.GetSyncType() == DB.SyncPathType.Remote ? PathOrigin.Server : PathOrigin.Client;
			_syncProblems.AddSyncProblem(path, pEvent.GetNodeType(), pError, pathOrigin);
		}

		private void ExecuteHandlers(EventHandlerExecutor pExecutor)
		{
			pExecutor.ExecuteAsync();
		}

		private void StartSyncingPath(DB.Models.Event pEvent)
		{
			_localReplica.ReplicaEvents.UpdateStatus(pEvent.Path, DB.SyncStatus.Syncing);
		}

		private void EndSyncingPath(object sender, SyncHandleEventArgs pResultArgs)
		{
			if (pResultArgs.Code == SyncHandleResult.Success)
			{
				// The pending replica event of a successfully handled path is deleted.
				_localReplica.ReplicaEvents.Delete(pResultArgs.Event.Event.Path);
			}
			else
			{
				// PathsSkipped and Cancelled take priority and are never downgraded to PathsFailed.
				if (_syncResult != SyncResult.PathsSkipped && _syncResult != SyncResult.Cancelled)
				{
					_syncResult = SyncResult.PathsFailed;
				}
				// A failed path keeps its record with status Failed, and its existing events are
				// then normalized.
				_localReplica.ReplicaEvents.UpdateStatus(pResultArgs.Event.Event.Path, DB.SyncStatus.Failed);

				try
				{
					_localReplica.ReplicaEvents.NormalizeExistingPathEvents(pResultArgs.Event.Event);
				}
				catch (Exception exception)
				{
					// Errors from normalizing are only logged and are not thrown back into the
					// executor's callback.
					_syncLog?.Error($"Failed to normalize events for failed path \"{pResultArgs.Event.Event.Path}\", ErrorCode: {pResultArgs.Code} --> {exception.Message}");
				}
			}
		}

		private void SolveSyncProblems()
		{
			// The check runs before SolveAll, so it sees the problems as they were before solving.
			var isSolvedFullSync = _syncProblems.GetAll().Any(sp =>
				sp.SyncError == SyncError.FullSyncRequired && sp.PathOrigin == PathOrigin.Server);

			_syncProblems.SolveAll(true);

			if (isSolvedFullSync)
			{
				// DetermineSyncType treats ClientIndexed as requiring a full sync, so the next run
				// is a full sync.
				SetWorkspaceFullSyncStatus(FullSyncStatus.ClientIndexed);
			}
		}

		private void FullIndexVaultWhenNeeded()
		{
			// A loadable replica that is not loaded yet skips indexing; a replica that is not
			// ILoadable skips this check.
			if (_loadableLocalReplica != null)
			{
				if (!_loadableLocalReplica.IsLoaded) { return; }
			}

			// Indexing goes ahead only when the index status is Done; any other status returns
			// without indexing.
			if(_localReplica.Indexer.GetIndexStatus() != DB.Indexing.IndexStatus.Done) { return; }

			bool hasPreferredIndexing;
			DB.Indexing.IndexType preferredIndexing;
			// The call is retried every 500 ms, with no limit, while the cache is not loaded, and
			// each wait blocks this task's thread; any other exception leaves the loop and the
			// method.
			while (true)
			{
				try
				{
					(hasPreferredIndexing, preferredIndexing) = _localReplica.GetPreferredIndexMethod();
					break;
				}
				catch (CacheNotLoadedException)
				{
					System.Threading.Tasks.Task.Delay(500).Wait();
				}
			}

			if (hasPreferredIndexing)
			{
				// WholeDrive and any type not listed index the full archive, while OnlyPaths
				// reindexes with an empty path list.
				switch(preferredIndexing)
				{
					case DB.Indexing.IndexType.WholeDrive:
						_localReplica.IndexFullArchive();
						break;
					case DB.Indexing.IndexType.OnlyPaths:
						_localReplica.ReindexPaths(new List<IPath>());
						break;
					default:
						_localReplica.IndexFullArchive(); 
						break;
				}
			}
			else
			{
				// When there is no preference, the full index is started through the async
				// variant.
				_localReplica.IndexFullArchiveAsync();
			}
		}

		/// <summary>
		/// Implementation of the cancel from Cancellable
		/// </summary>
		protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
		{
			// The cancel is confirmed at once; the running work stops through the shared token
			// handed out by GetToken.
			confirmCancel.Confirm();
		}
	}
}
