using System.Threading.Tasks;
using Client.Vault;
using SoldeLor.Cancellation;
using Workspace;

namespace Client.Workspace
{
    /// <summary>
    /// A workspace that syncs through its vault; it has none until SetVault.
    /// </summary>
    public interface IClientWorkspace<VaultType> : IWorkspace
        where VaultType : class, IClientVault
    {
        bool HasVault { get; }
        VaultType Vault { get; }

        void SetVault(VaultType vault);
        Task Open();
        Task Close();
        void Cancel(CancellationInfo info);
    }
}
