/*
 * Marks a remote file conflict. Handling comes from the inherited class, and the type adds only a
 * text prefix for logs and a static average time that starts at one second.
 */
using System;
using System.Collections.Generic;
using SoldeLor.Client.Replica;
using SoldeLor.Event;
using SoldeLor.Replica;

namespace SoldeLor.Syncing.Remote.File
{
    public class Conflict : ClientSyncHandler
    {
        private static readonly List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = new TimeSpan(0, 0, 1);

        /// <summary>
        /// Reads the class-wide value shared by all instances.
        /// </summary>
        public static TimeSpan GetAvgTime()
        {
            return _AvgCompletionTime;
        }

        public Conflict(IIdentifiable UniqueSyncjobId, ICompareEvent pEvent, IClientLocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, Logging.ILog logger)
            : base(UniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, logger)
        {
        }

        public override string ToString()
        {
            return "Remote File Conflict => " + base.ToString();
        }
    }
}
