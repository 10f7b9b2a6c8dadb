using Client.Vault.Service;
using Client.Workspace;

namespace Service.Workspace
{
    /// <summary>
    /// A workspace of the service: it syncs through a service vault.
    /// </summary>
    public interface IServiceWorkspace<VaultType> : IClientWorkspace<VaultType>
        where VaultType : class, IServiceVault
    {
    }
}
