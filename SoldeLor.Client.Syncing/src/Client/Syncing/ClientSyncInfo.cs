/*
 * Holds one workspace's sync context: its name and label, log group, local replica, recorded sync
 * problems and database unit-of-work factory. The constructor sets all of these, but not
 * SyncInfoNotifier, which is publicly settable and stays null until a caller assigns it.
 */
using Logging;
using global::IO;
using SoldeLor.DB.UnitOfWork;
using SoldeLor.Utils;
using Problems.Sync;
using SoldeLor.Client.Replica;
using global::Client.Problems.Sync;
using SoldeLor.Syncing;
using SoldeLor.Replica;

namespace SoldeLor.Client.Syncing
{
    public class ClientSyncInfo : IClientSyncInfo
    {
        public string WorkspaceName { get; private set; }
        public string WorkspaceLabel { get; private set; }
        public LogGroup Logs { get; private set; }
        public IClientLocalReplica LocalReplica { get; private set; }
        public ISyncProblems<IClientSyncProblem> SyncProblems { get; private set; }
        public IUnitOfWorkFactory UnitOfWorkFactory { get; private set; }
        public ISyncInfoHandlerNotifier SyncInfoNotifier { get; set; }
        

       
        /// <summary>
        /// Each argument is stored as given, with no null checks or copying.
        /// </summary>
        public ClientSyncInfo(string workspaceName, string workspaceLabel, IClientLocalReplica localReplica, IUnitOfWorkFactory unitOfWorkFactory, ISyncProblems<IClientSyncProblem> syncProblems, LogGroup logs)
        {
            WorkspaceName = workspaceName;
            WorkspaceLabel = workspaceLabel;
            LocalReplica = localReplica;
            UnitOfWorkFactory = unitOfWorkFactory;
            SyncProblems = syncProblems;
            Logs = logs;
        }
    }
}
