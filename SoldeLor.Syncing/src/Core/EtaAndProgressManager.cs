/*
 * Tracks progress and remaining time per sync job. The manager singleton hands out one session per
 * sync id, made on first request, and each session recomputes its figures from its handlers
 * whenever handlers are added, it starts, or a handler updates, then raises Changed. Finish forces
 * 100 percent and a zero ETA, clears the handlers and removes the session, so a later
 * GetSessionByGuid for the same id makes a fresh one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SoldeLor.Syncing
{
    /// <summary>
    /// Progress and remaining time of one sync job's handlers; a finished session leaves the
    /// manager.
    /// </summary>
    public class EtaAndProgressSession
    {
        private readonly List<ISyncHandler> handlers = new List<ISyncHandler>();

        public Guid SyncId { get; }
        public bool Running { get; private set; }
        public double Progress { get; private set; }
        public TimeSpan ETA { get; private set; }

        public event EventHandler<EtaAndProgressionArgsEventArgs> Changed;

        public EtaAndProgressSession(Guid pSyncId)
        {
            SyncId = pSyncId;
        }

        public void AddHandlers(IEnumerable<ISyncHandler> pHandlers)
        {
            lock (handlers)
                handlers.AddRange(pHandlers.Where(h => !handlers.Contains(h)));
            Recalculate();
        }

        public void Start()
        {
            Running = true;
            Recalculate();
        }

        public void UpdateHandler(ISyncHandler handler) => Recalculate();

        public void Finish()
        {
            Running = false;
            Progress = 100;
            ETA = TimeSpan.Zero;
            Changed?.Invoke(this, new EtaAndProgressionArgsEventArgs(ETA, Progress));
            lock (handlers)
                handlers.Clear();
            EtaAndProgressManager.Instance.RemoveSession(SyncId);
        }

        private void Recalculate()
        {
            lock (handlers)
            {
                // With no handlers the figures stay as they were and Changed is not raised.
                if (handlers.Count == 0)
                    return;
                // Progress is the plain mean of each handler's progress capped at 100, and ETA
                // sums only unfinished handlers' ETAs. Example: handlers at 100 and 50 percent
                // with ETAs 0 and 20 s give Progress 75 and ETA 20 s.
                Progress = handlers.Average(h => Math.Min(100, h.Progress));
                ETA = TimeSpan.FromTicks(handlers.Where(h => h.Progress < 100).Sum(h => h.ETA.Ticks));
            }
            Changed?.Invoke(this, new EtaAndProgressionArgsEventArgs(ETA, Progress));
        }
    }

    public class EtaAndProgressManager
    {
        public static EtaAndProgressManager Instance { get; } = new EtaAndProgressManager();

        private readonly ConcurrentDictionary<Guid, EtaAndProgressSession> sessions = new ConcurrentDictionary<Guid, EtaAndProgressSession>();

        /// <summary>
        /// The session of the sync job, made on first use.
        /// </summary>
        public EtaAndProgressSession GetSessionByGuid(Guid pSyncId) => sessions.GetOrAdd(pSyncId, id => new EtaAndProgressSession(id));

        public void RemoveSession(Guid pSyncId) => sessions.TryRemove(pSyncId, out _);
    }
}
