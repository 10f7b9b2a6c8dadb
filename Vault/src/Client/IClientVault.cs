using System;
using System.Threading.Tasks;
using SoldeLor.Cancellation;
using SoldeLor.Client.Replica;
using SoldeLor.Client.Syncing;

namespace Client.Vault
{
    /// <summary>
    /// The local side of one workspace: its replica, its sync and the triggers that start it.
    /// </summary>
    public interface IClientVault : ICancellable, IDisposable
    {
        string WorkspaceName { get; }
        string WorkspaceLabel { get; }
        IClientLocalReplica LocalReplica { get; }
        IClientSyncInfo ClientInfo { get; }

        Task Open();
        Task Close();
        void Sync(string caller, string reason);
    }
}
