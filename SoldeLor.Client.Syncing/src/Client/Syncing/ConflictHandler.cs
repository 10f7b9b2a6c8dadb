namespace SoldeLor.Client.Syncing
{
    using SoldeLor.DB;
    using SoldeLor.Event;
    using IO;
    using Logging;
    using SoldeLor.Client.Replica;
    using SoldeLor.Replica;
    using SoldeLor.Syncing;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Pulls conflicting events out of the event list, turns the ones it can resolve back into
    /// forced normal events, and returns the rest.
    /// </summary>
    public class ConflictHandler : IConflictHandler
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(ConflictHandler));
        private ILog syncLog;
        private readonly IClientLocalReplica localReplica;

        /// <summary>
        /// With this constructor syncLog and localReplica stay null; logging is null-guarded but
        /// ProvideConflictSolution would throw on localReplica.
        /// </summary>
        public ConflictHandler()
        {
        }

        public ConflictHandler(ILog externalLog, IClientLocalReplica pLocalReplica)
        {
            this.syncLog = externalLog;
            this.localReplica = pLocalReplica;
        }

        /// <summary>
        /// pEvents is changed in place: conflicts are removed, and resolved ones are re-added as
        /// solution events. The returned list holds only the conflicts that remain unresolved, and
        /// is empty when none were found.
        /// </summary>
        public List<ICompareEvent> HandleConflicts(List<ICompareEvent> pEvents, bool pAutoSolve)
        {
            List<ICompareEvent> ConflictEvents = pEvents.Where(e => e.IsConflict == true).ToList();
            if (ConflictEvents.Count > 0)
            {
                this.syncLog?.Info(string.Format("Detected {0} conflicts.", ConflictEvents.Count));

                // remove all from pEvents since we need to add the correct version they wanted to sync.
                pEvents.RemoveAll(e => e.IsConflict == true);

                // The ConflictHandler should autosolve where it is safe.
                this.AutoSolveSafeConflicts(pEvents, ConflictEvents);

                // The safe pass always runs first, so the autosolve-all pass sees only the
                // conflicts the safe pass left behind.
                if (pAutoSolve && ConflictEvents.Count > 0)
                {
                    this.syncLog?.Info("Attempting to automatically resolve conflicts...");
                    this.AutosolveAllConflicts(pEvents, ConflictEvents);
                    if(ConflictEvents.Count > 0)
                    {
                        this.syncLog?.Info(string.Format("{0} conflicts could not be automatically resolved.", ConflictEvents.Count));
                    }
                    else
                    {
                        this.syncLog?.Info("All conflicts were resolved automatically.");
                    }

                    // return all conflicts that still exists.
                    return ConflictEvents;
                }
                else
                {
                    // return all conflicts where auto solve was failes or disable, conflicts are set as failed in main worker.
                    return ConflictEvents;
                }
            }

            // return no conflicts since we send back original pEvents
            return ConflictEvents;
        }

        /// <summary>
        /// This function will make an auto-resolve where it is guarantied to be safe.
        /// For these cases we are looking at the nature of the conflict.
        /// 
        /// There are four cases:
        /// 1) Local deletes and updated/new on other side
        /// 2) Remote deletes and updated/new on other side
        /// 3) New files on each side
        /// 4) New folders on each side
        ///
        /// If non of this cases match we will add the conflict to '<code>pConflicts</code>' and process it
        ///  either auto solve all (soft or strong mode), prompt user or fail the transfer based on what is specified
        /// by configuration.
        /// </summary>
        /// <param name="pEvents">The events, which is the same as the events specified in the handle function.</param>
        /// <param name="pConflicts">The conflicts.</param>
        internal void AutoSolveSafeConflicts(List<ICompareEvent> pEvents, List<ICompareEvent> pConflicts)
        {
            /*
            * 1) Sends local side version and deletes
            * Local Side is EventType: 5 
            * and
            * Remote Side is EventType: 3,4,7,8,9,6,10
            */
            foreach (ICompareEvent conflict in pConflicts.Where(ce => ce.ConflictTypes.LocalEventType == EventType.Deleted).ToList())
            {
                // Local delete with a remote add or delete uploads the local delete; any other
                // remote change wins and is downloaded.
                switch (conflict.ConflictTypes.RemoteEventType)
                {
                    case EventType.New:
                    case EventType.Deleted:
                        this.ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.LocalEventType, SyncDirection.Upload, SyncPathType.Local);
                        break;
                    default:
                        this.ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.RemoteEventType, SyncDirection.Download, SyncPathType.Remote);
                        break;
                }
            }

            /*
             * 2) Sends local side deletes.
             * Local Side is EventType: 3,4,7,8,9,6,10
             * and
             * Remote Side is EventType: 5 
             */
            foreach (ICompareEvent conflict in pConflicts.Where(ce => ce.ConflictTypes.RemoteEventType == EventType.Deleted).ToList())
            {
                // Conflicts resolved in the first loop were already removed from pConflicts, so
                // local-delete/remote-delete pairs never reach this loop.
                switch (conflict.ConflictTypes.LocalEventType)
                {
                    case EventType.New:
                        this.ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.RemoteEventType, SyncDirection.Download, SyncPathType.Remote);
                        break;
                    case EventType.Deleted:
                        this.ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.LocalEventType, SyncDirection.Upload, SyncPathType.Local);
                        break;
                    default:
                        this.ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.LocalEventType, SyncDirection.Upload, SyncPathType.Local);
                        break;
                }
            }

            /*
             * 3) Are the changes new files at both sides.
             * Local Side is EventType: 3
             * and
             * Remote Side is EventType: 3 
             */
            foreach (ICompareEvent conflict in pConflicts.Where(ce => ce.ConflictTypes.LocalEventType == EventType.New && ce.ConflictTypes.RemoteEventType == EventType.New).ToList())
            {
                // For an add on both sides, the remote version wins.
                this.ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.RemoteEventType, SyncDirection.Download, SyncPathType.Remote);
            }

            /*
             * 4) Are the changes new folders at both sides.
             * Local Side is EventType: 4
             * and
             * Remote Side is EventType: 4 
             */
            foreach (ICompareEvent conflict in pConflicts.Where(ce => ce.Event.GetNodeType() == NodeType.File && ce.ConflictTypes.LocalEventType == EventType.Renamed && ce.ConflictTypes.RemoteEventType == EventType.Renamed).ToList())
            {
                // This only matches file nodes renamed on both sides; the remote rename wins.
                this.ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.RemoteEventType, SyncDirection.Download, SyncPathType.Remote);
            }
        }

        /// <summary>
        /// Any conflict with a local Add takes the remote side; all others, including those with a
        /// remote Add, take the local side.
        /// </summary>
        internal void AutosolveAllConflicts(List<ICompareEvent> pEvents, List<ICompareEvent> pConflicts)
        {
            // Iterates over a snapshot because ProvideConflictSolution removes each conflict from
            // pConflicts.
            foreach(ICompareEvent conflict in pConflicts.ToList())
            {
                if(conflict.ConflictTypes.LocalEventType == EventType.New)
                {
                    ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.RemoteEventType, SyncDirection.Download, SyncPathType.Remote);
                }
                else if(conflict.ConflictTypes.RemoteEventType == EventType.New)
                {
                    ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.LocalEventType, SyncDirection.Upload, SyncPathType.Local);
                }
                else
                {
                    ProvideConflictSolution(pEvents, pConflicts, conflict, conflict.ConflictTypes.LocalEventType, SyncDirection.Upload, SyncPathType.Local);
                }
            }
        }

        /// <summary>
        /// Provides the conflict solution for a given conflict, whether it is the local or the remote side that contains the changes we want to sync.
        /// The solution event is added to the events, removed from the conflicts, and the pending events of the other side are deleted.
        /// </summary>
        /// <param name="pConflictEvent">The event in conflict.</param>
        /// <param name="pTargetSyncDirection">The direction we should sync in. Is it Client to Server or Server to Client ? </param>
        private ICompareEvent ProvideConflictSolution(List<ICompareEvent> pEvents, List<ICompareEvent> pConflicts, ICompareEvent pConflictEvent, EventType pTargetEventType, SyncDirection pTargetSyncDirection, SyncPathType pTargetSyncPathType)
        {
            // The event type names are captured before the event is rewritten, so the log shows
            // the original types on both sides.
            string localEvent = pConflictEvent.ConflictTypes.LocalEventType.ToString();
            string remoteEvent = pConflictEvent.ConflictTypes.RemoteEventType.ToString();
            // Select one side to remain the current master version for the conflicting path.
            ICompareEvent conflictSolutionEvent = this.ConstructConflictSolutionEvent(pConflictEvent, pTargetEventType, pTargetSyncDirection, pTargetSyncPathType);

            // Add event so it can be handled correct and delete events attached to conflict resolve path.
            pEvents.Add(conflictSolutionEvent);

            // Remove from conflicts
            pConflicts.Remove(pConflictEvent);
            // The winning side's pending replica events are kept and the losing side's events for
            // the same path are deleted.
            string conflictEventName;
            string noConflictEventName;
            if (pTargetSyncPathType == SyncPathType.Remote)
            {
                this.localReplica.ReplicaEvents.Delete(conflictSolutionEvent.Event.Path, SyncPathType.Local);
                conflictEventName = remoteEvent;
                noConflictEventName = localEvent;
            }
            else
            {
                this.localReplica.ReplicaEvents.Delete(conflictSolutionEvent.Event.Path, SyncPathType.Remote);
                conflictEventName = localEvent;
                noConflictEventName = remoteEvent;
            }

            this.syncLog?.Info("Autosolved conflict for path [" + conflictSolutionEvent.Event.Path + "] using the " + pTargetSyncPathType.ToString() + " version with event type: " + conflictEventName 
                + ". Other side event type was: "+ noConflictEventName +".");
            return conflictSolutionEvent;
        }

        /// <summary>
        /// This mutates the conflict event in place rather than copying it, so the same object is
        /// removed from pConflicts and added to pEvents.
        /// </summary>
        private ICompareEvent ConstructConflictSolutionEvent(ICompareEvent pConflictEvent, EventType pTargetEventType, 
            SyncDirection pTargetSyncDirection, SyncPathType pTargetSyncPathType)
        {
            // Get a reference to the conflciting compare event.
            ICompareEvent solutionCompareEvent = pConflictEvent;

            // Update event to match solution.
            solutionCompareEvent.Event.SetEventType(pTargetEventType);
            // Force is set so the solution is processed even if a later comparison would otherwise
            // skip it.
            solutionCompareEvent.Event.SetSyncDirection(pTargetSyncDirection);
            solutionCompareEvent.Event.SetSyncType(pTargetSyncPathType);

            // Make sure that the sync solution is always processed.
            solutionCompareEvent.Force = true;

            // Resolve and return.
            solutionCompareEvent.ResolveConflict();
            return solutionCompareEvent;
        }
    }
}
