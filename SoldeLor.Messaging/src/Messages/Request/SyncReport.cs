/*
 * Request carrying the outcome of a sync for one workspace under a task ID: a SyncResult, a
 * SyncType that marks a full or a path sync, a list of SyncProblem entries and an UpdateTimers
 * flag. The problems list reference is stored as given, not copied, and ToString shows only the
 * workspace name.
 */
using Messaging.Request;
using SoldeLor.Syncing;
using System;
using System.Collections.Generic;
using SoldeLor.Messaging.Objects;

namespace SoldeLor.Messaging.Messages.Request
{
    public class SyncReport : RequestMessage
    {
        public SyncReport(Guid pTaskID, String pWorkspaceName, bool pUpdateTimers, SyncResult pSyncResult, SyncType pSyncType, List<SyncProblem> problems)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
            UpdateTimers = pUpdateTimers;
            SyncResult = pSyncResult;
            SyncType = pSyncType;
            Problems = problems;
        }

        public String WorkspaceName { get; set; }
        public bool UpdateTimers { get; set; }
        public SyncResult SyncResult { get; set; }
        public SyncType SyncType { get; set; }
        public List<SyncProblem> Problems { get; set; }

        public override String ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "]";
        }
    }
}
