/*
 * Builds a vault of the requested type from a descriptor.
 */
namespace Vault
{
    public interface IVaultFactory<VaultType>
    {
        VaultType Create(VaultDescriptor desc);
    }
}
