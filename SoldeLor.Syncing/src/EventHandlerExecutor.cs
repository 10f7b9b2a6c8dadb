/*
 * Turns a list of compare events into sync handlers and runs them, either one by one on the
 * calling thread or through the AsyncHandlerQueueController queue keyed by the sync job's id.
 * AddEvents must come first. It fills nodeCache with node info unless IsFullSync is set, has
 * SyncHandlerFactory build one handler per event, queues each handler with an action from
 * SyncHandleActionFactory, links the actions and registers the handlers with the progress session.
 * Execute or ExecuteAsync then drains that work and afterwards clears both lists and finishes the
 * session. Events raised by handlers are re-raised from this executor's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using IO;
using IO.Path;
using Logging;
using Messaging.Client;
using SoldeLor.Cancellation;
using SoldeLor.DB;
using SoldeLor.Event;
using SoldeLor.Replica;
using SoldeLor.Utilities;

namespace SoldeLor.Syncing
{
    public class EventHandlerExecutor : ITokenCancelled, IIdentifiable
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(EventHandlerExecutor));

        /// <summary>
        /// Guards against a second Execute or ExecuteAsync while one is running; the second call
        /// logs and returns without doing any work.
        /// </summary>
        private bool _Executing;
        public ISyncHandlerFactory SyncHandlerFactory { get; set; }
        public ISyncHandleActionFactory SyncHandleActionFactory { get; set; }
        /// <summary>
        /// Handlers in event order; Execute dequeues from it, and ExecuteAsync passes it to the
        /// queue controller.
        /// </summary>
        public Queue<ISyncHandler> SyncHandlers { get; private set; } = new Queue<ISyncHandler>();
        /// <summary>
        /// Holds one action per handler whose action could be created, and is replaced by the
        /// linked list from SyncHandlerActionLinker once all handlers are built.
        /// </summary>
        public List<ISyncHandleAction> SyncHandlersActions { get; private set; } = new List<ISyncHandleAction>();
        public event EventHandler<SyncHandleEventArgs> OnStart;
        public event EventHandler<SyncHandleEventArgs> OnComplete;
        public event EventHandler<SyncHandleEventArgs> OnConflict;
        public event EventHandler<SyncHandleErrorEventArgs> OnFailedPath;
        public event EventHandler<SyncHandleSpecialExceptionEventArgs> OnSpecialException;
        private readonly ILocalReplica _localReplica;
        private readonly IRemoteReplica _remoteReplica;
        private CancellationToken _CancellationToken;
        private readonly ILog syncLog;
        private readonly IIdentifiable syncJob;
        public int Count { get { return SyncHandlers.Count; } }
        public bool IsFullSync { get; set; }
        public Guid UniqueId { get; private set; }
        public bool IsCancelled => _CancellationToken.IsCancellationRequested;
        private readonly ISyncNodeCache nodeCache;
        /// <summary>
        /// The unique id is taken from syncJob, so the progress session and the async queue
        /// for this executor share that id.
        /// </summary>
        public EventHandlerExecutor(ILog logger, ILocalReplica local, IRemoteReplica remote, ISyncNodeCache nodeCache, IIdentifiable syncJob)
        {
            syncLog = logger;
            _localReplica = local;
            _remoteReplica = remote;
            this.syncJob = syncJob;
            UniqueId = syncJob.UniqueId;
            // Until SetToken is called with another token, IsCancelled stays false and the
            // execution loops never stop early.
            SetToken(CancellationToken.None);

            this.nodeCache = nodeCache;
        }

        public EventHandlerExecutor(ILog logger, ILocalReplica local, IRemoteReplica remote, ISyncNodeCache nodeCache, IIdentifiable syncJob, CancellationToken cancellationToken) : this(logger, local, remote, nodeCache, syncJob)
        {
            SetToken(cancellationToken);
        }

        #region Events Management

        /// <summary>
        /// Node info is fetched before the handlers are built, so the cache passed to each handler
        /// already holds it.
        /// </summary>
        public void AddEvents(List<ICompareEvent> events)
        {
            GetNodeInfoForHandlersWhenNotFullSyncing(events);
            ConstructHandlers(events);
            EtaAndProgressManager.Instance.GetSessionByGuid(UniqueId).AddHandlers(SyncHandlers);
        }

        private void ConstructHandlers(List<ICompareEvent> events)
        {
            syncLog?.Info("Creating handlers from events..");
            events.ForEach(@event =>
            {
                // Returning from the lambda skips only this event; once either replica's token is
                // cancelled, every remaining event is skipped the same way.
                if (_localReplica.SyncCancellationToken.IsCancellationRequested || _remoteReplica.SyncCancellationToken.IsCancellationRequested) { return; }

                ISyncHandler handler = SyncHandlerFactory.CreateHandler(syncJob, @event, _localReplica, _remoteReplica, this.nodeCache, syncLog);
                if (handler != null)
                {
                    // Callbacks are attached before queueing, so the handler's events reach this
                    // executor's subscribers from its first run.
                    AddCallbacksToHandler(handler);
                    AddHandlerToCorrectList(handler, @event);
                }
                else
                {
                    syncLog?.Error("Failed to create a handler for event " + @event.Event.GetObjectState());
                    // A handler that could not be built is reported through OnFailedPath with
                    // FileDoesntExist, and the event gets no handler.
                    OnFailedPath?.Invoke(this, new SyncHandleErrorEventArgs(@event.Event, Problems.Sync.SyncError.FileDoesntExist));
                }
            });

            syncLog?.Info("Linking handlers..");
            // Linking runs once, after every action has been added, and the linker receives the
            // whole list.
            LinkSyncActionHandlers();
            syncLog?.Info($"{SyncHandlers.Count} handler(s) created");
        }

        private void GetNodeInfoForHandlersWhenNotFullSyncing(List<ICompareEvent> events)
        {
            if (IsFullSync) { return; }
            try
            {
                List<ICompareEvent> localEvents = events.Where(e => e.Event.GetSyncType() == SyncPathType.Local).ToList();
                List<ICompareEvent> remoteEvents = events.Where(e => e.Event.GetSyncType() == SyncPathType.Remote).ToList();

                if (localEvents.Count > 0)
                {
                    syncLog?.Info("Get node info for LocalChange Events..");
                    // Local paths are queried 5000 at a time and remote ones 1000 at a time; both
                    // sets of paths are built with the local replica's path factory.
                    GetNodesFromEventsInBatch(_localReplica.PathFactory, _localReplica, localEvents, 5000, n =>
                    {
                        nodeCache.AddLocal(n);
                    });
                }
                if (remoteEvents.Count > 0)
                {
                    syncLog?.Info("Get node info for RemoteChange Events..");
                    GetNodesFromEventsInBatch(_localReplica.PathFactory, _remoteReplica, remoteEvents, 1000, n =>
                    {
                        nodeCache.AddRemote(n);
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so the handlers are still built and use whatever the
                // cache already holds.
                syncLog?.Info($"Error receiving nodes sizes [Error: {ex.GetType()}]");
                log?.Info("Error receiving nodes sizes");
            }
        }

        private void GetNodesFromEventsInBatch(IPathFactory pathFactory, IReplica pReplica, List<ICompareEvent> pEvents, int pBatchSize, Action<INodeInfo> pAction)
        {
            // Example: 12000 events with batch size 5000 give Math.Ceiling(2.4) = 3 batches,
            // starting at 0, 5000 and 10000.
            double batchCount = Math.Ceiling((double)pEvents.Count / pBatchSize);

            for (int i = 0; i < batchCount; i++)
            {
                if (batchCount > 1) { syncLog?.Info($"Getting Nodes for Events: Batch {i + 1}/{batchCount}"); }
                int seed = i * pBatchSize;
                // Shrinks the last batch to what is left, 2000 in that example; pBatchSize changes
                // only on this last pass, so the earlier seeds stay correct.
                if ((i * pBatchSize) + pBatchSize > pEvents.Count) { pBatchSize = pEvents.Count - (i * pBatchSize); }
                List<ICompareEvent> copy = pEvents.GetRange(seed, pBatchSize);
                List<IPath> paths = copy.Select(e => pathFactory.CreateFromRelativePath(e.Event.Path)).ToList();

                try
                {
                    List<INodeInfo> nodes = null;
                    Dictionary<IPath, global::Messaging.Enum.ResponseCode> exceptionPaths = null;
                    pReplica.GetNodes(paths, out nodes, out exceptionPaths);
                    if (nodes.Count > 0) { nodes.ForEach(n => pAction.Invoke(n)); }
                }
                catch (Exception ex)
                {
                    if (!_CancellationToken.IsCancellationRequested)
                    {
                        // Unless cancelled, a failed batch is retried by recursion in
                        // quarter-sized batches, for example 2000, 500, 125, 32, 8, 2, 1. A path
                        // that still fails on its own is logged and skipped.
                        if (pBatchSize > 1) { GetNodesFromEventsInBatch(pathFactory, pReplica, copy, (int)Math.Ceiling((float)pBatchSize / 4), pAction); }
                        syncLog?.Info($"Error receiving nodes sizes {pReplica}, skip {pBatchSize} [Error: {ex.GetType()}]");
                        log.Debug($"Error receiving nodes sizes {pReplica}, skip {pBatchSize} from {paths.Select(p => p.Relative).Aggregate((p1, p2) => p1 + "," + p2)} [Error: {ex.GetType()}]", ex);
                    }
                }
            }
        }

        #endregion

        #region Handler Management

        private void AddHandlerToCorrectList(ISyncHandler handler, ICompareEvent compareEvent)
        {
            // A FailedPaths event throws, which ends ConstructHandlers and AddEvents for the
            // remaining events; its handler already has callbacks but is never queued.
            if (compareEvent.Event.GetSyncType() == SyncPathType.FailedPaths)
            {
                throw new ArgumentException("Sync type from event " + compareEvent.Event.Path + " is Failed Path");
            }
            else
            {
                // The handler is queued even when no action can be created for it, so the
                // sequential Execute still runs it.
                SyncHandlers.Enqueue(handler);
                // The action captures the token current at this moment, and a later SetToken does
                // not reach it.
                ISyncHandleAction syncActionHandler = this.SyncHandleActionFactory.CreateAction(handler, _CancellationToken);
                if (syncActionHandler != null)
                {
                    SyncHandlersActions.Add(syncActionHandler);
                }
                else
                {
                    syncLog?.Error("Failed to create action handler from " + handler.CompareEvent.Event.Path);
                }
            }
        }

        private void LinkSyncActionHandlers()
        {
            SyncHandlersActions = SyncHandlerActionLinker.LinkActions(SyncHandlersActions);
        }

        private void AddCallbacksToHandler(ISyncHandler handler)
        {
            // Each lambda reads the executor's event at raise time, so subscribers added after
            // AddEvents still get the calls, with the handler as sender.
            handler.OnStart += (o, e) => OnStart?.Invoke(o, e);
            handler.OnConflict += (o, e) => OnConflict?.Invoke(o, e);
            handler.OnFailedPath += (o, e) => OnFailedPath?.Invoke(o, e);
            handler.OnSpecialException += (o, e) => OnSpecialException?.Invoke(o, e);
            handler.OnComplete += (o, e) => OnComplete?.Invoke(o, e);
        }

        private void ClearAllHandlers()
        {
            SyncHandlers.Clear();
            SyncHandlersActions.Clear();
            // Ends the progress session after the queue and the action list are emptied.
            EtaAndProgressManager.Instance.GetSessionByGuid(UniqueId).Finish();
        }

        #endregion

        #region Execution

        public void Execute()
        {
            if (_Executing)
            {
                syncLog?.Info("handlers already executing, please wait...");
                return;
            }

            syncLog?.Info("Start executing handlers...");
            EtaAndProgressManager.Instance.GetSessionByGuid(UniqueId).Start();

            _Executing = true;
            // Runs on the calling thread and returns only when the queue is empty or cancellation
            // stops the loop.
            ExecuteHandlers();
            _Executing = false;

            syncLog?.Info("All handlers executed...");
        }

        private void ExecuteHandlers()
        {
            // Cancellation is checked only between handlers, so a handler that is already running
            // finishes first.
            while (this.Count > 0 && !_CancellationToken.IsCancellationRequested)
            {
                var start = DateTime.Now;

                ISyncHandler handler;
                lock (this.SyncHandlers)
                {
                    handler = SyncHandlers.Dequeue();
                }
                try
                {
                    this.syncLog?.Debug("Run handler [" + handler.GetType().FullName + "]");
                    handler.Run();
                    this.syncLog?.Debug("handler [" + handler.GetType().FullName + "] completed");
                }
                catch (Exception ex)
                {
                    // A failing handler is logged and reported to OnComplete as FailedHandler, and
                    // the loop then moves on to the next handler.
                    var eventOrigin = handler.CompareEvent.Event.GetSyncType() == SyncPathType.Local ? "server" : "client";
                    this.syncLog?.Error("Failed processing " + eventOrigin + " event '" + handler.CompareEvent.Event.GetObjectState() + "'", ex);
                    this.OnComplete?.Invoke(this, SyncHandleEventArgs.GetEventArgs(handler.CompareEvent, SyncHandleResult.FailedHandler));
                }

                var diff = DateTime.Now - start;
                // The duration is printed as hh:mm:ss.fff without days; 1.5 seconds prints as
                // 00:00:01.500.
                syncLog?.Debug($"Action {GetType().FullName} done took {$"{diff.Hours.ToString().PadLeft(2, '0')}:{diff.Minutes.ToString().PadLeft(2, '0')}:{diff.Seconds.ToString().PadLeft(2, '0')}.{diff.Milliseconds.ToString().PadLeft(3, '0')}"}");
            }

            // Runs after a normal finish and after cancellation alike, so handlers left in the
            // queue are discarded and the session is finished.
            ClearAllHandlers();
            _Executing = false;
        }

        public void ExecuteAsync()
        {
            if (_Executing)
            {
                syncLog?.Info("handlers already executing, please wait...");
                return;
            }

            syncLog?.Info("Start executing handlers...");
            EtaAndProgressManager.Instance.GetSessionByGuid(UniqueId).Start();

            _Executing = true;
            try
            {
                // Blocks the caller. Wait with the token throws OperationCanceledException when
                // the token is cancelled, while an error inside the task arrives wrapped in an
                // AggregateException and goes to the general catch.
                ExecuteHandlersParallel().Wait(this._CancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Errors from stopping or removing the queue are ignored, so cancellation still
                // resets the flag and writes its log line.
                try { AsyncHandlerQueueController.Instance.StopQueue(syncJob.UniqueId); } catch { }
                try { AsyncHandlerQueueController.Instance.RemoveQueue(syncJob.UniqueId); } catch { }

                _Executing = false;
                syncLog?.Info("Async handlers cancelled");
                return;
            }
            catch (Exception)
            {
                _Executing = false;
                throw;
            }

            _Executing = false;
            syncLog?.Info("All handlers executed...");
        }

        private async Task ExecuteHandlersParallel()
        {
            // The queue is keyed by the sync job's id, the same value as UniqueId, and receives
            // the handler queue and the token.
            AsyncHandlerQueueController.Instance.CreateQueueForSync(this.syncJob.UniqueId, this.SyncHandlers, _CancellationToken);
            AsyncHandlerQueueController.Instance.StartQueue(this.syncJob.UniqueId);
            this.SyncHandlersActions.ForEach(a => AsyncHandlerQueueController.Instance.AddAction(this.syncJob.UniqueId, a));

            await Task.Run(() =>
            {
                // Polls every 500 milliseconds on a thread-pool thread until the controller
                // reports that execution has stopped.
                while (!AsyncHandlerQueueController.Instance.ExecutionStopped(this.syncJob.UniqueId))
                {
                    Task.Delay(500).Wait();
                }
            });

            // The queue is stopped and removed before the handlers are cleared and the session is
            // finished.
            AsyncHandlerQueueController.Instance.StopQueue(this.syncJob.UniqueId);
            AsyncHandlerQueueController.Instance.RemoveQueue(this.syncJob.UniqueId);

            ClearAllHandlers();
            this.syncLog?.Debug("All tasks finished");
            _Executing = false;
        }

        #endregion

        #region Cancellation

        public void SetToken(CancellationToken token)
        {
            // Only checks made after this call see the new token; actions that already exist keep
            // the old one.
            _CancellationToken = token;
        }

        public void ThrowWhenCancelled()
        {
            _CancellationToken.ThrowIfCancellationRequested();
        }

        #endregion
    }
}
