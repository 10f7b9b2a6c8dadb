/*
 * Abstract base for the client side of a workspace vault. The constructor takes the name, label
 * and logs from a descriptor. Subclasses set the replica, sync and problem objects and implement
 * Open, Close and Sync, and cancelling is forwarded to the Syncer.
 */
using System.Threading.Tasks;
using Client.Problems.Sync;
using Ignores;
using Logging;
using Logging.Targets;
using SoldeLor.Cancellation;
using SoldeLor.Client.Replica;
using SoldeLor.Client.Syncing;
using SoldeLor.DB.UnitOfWork;
using SoldeLor.Syncing;
using global::Vault;

namespace Client.Vault
{
    /// <summary>
    /// Holds what a client vault is built from; subclasses fill it in their constructor and
    /// decide what opening, closing and syncing do.
    /// </summary>
    public abstract class ClientVault : Cancellable, IClientVault
    {
        /// <summary>
        /// Falls back to the named application logger when the descriptor has no log group or the
        /// group returns no log, so it is never left unset.
        /// </summary>
        protected readonly ILog applicationLog;

        public string WorkspaceName { get; }
        public string WorkspaceLabel { get; }

        public LogGroup Logger { get; protected set; }
        public IUnitOfWorkFactory UnitOfWorkFactory { get; protected set; }
        public IIgnores Ignores { get; protected set; }
        public IClientLocalReplica LocalReplica { get; protected set; }
        public IClientSyncProblems SyncProblems { get; protected set; }
        public IClientSyncInfo ClientInfo { get; protected set; }
        public Syncer<IClientSyncInfo> Syncer { get; protected set; }

        protected ClientVault(VaultDescriptor pDescriptor)
        {
            WorkspaceName = pDescriptor.Name;
            WorkspaceLabel = pDescriptor.Label;
            Logger = pDescriptor.Logs;
            applicationLog = pDescriptor.Logs?.GetLog(LogTargets.ApplicationLog) ?? LogManager.GetNamedLogger(LogTargets.ApplicationLog);
        }

        public abstract Task Open();
        public abstract Task Close();
        public abstract void Sync(string caller, string reason);

        /// <summary>
        /// Cancels the sync of this vault; the confirmation is always given.
        /// </summary>
        protected override void DoCancel(ConfirmCancel confirmCancel, CancellationInfo info)
        {
            try
            {
                // Syncer may still be unset if a subclass has not built it yet; in that case
                // nothing is cancelled.
                Syncer?.Cancel(info);
            }
            finally
            {
                // Placed in finally, so an exception from Syncer.Cancel still propagates, but only
                // after the confirmation has been given.
                confirmCancel.Confirm();
            }
        }
    }
}
