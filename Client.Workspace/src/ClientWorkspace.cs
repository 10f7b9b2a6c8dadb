/*
 * Gives a vault a workspace identity whose name and label come from the creation descriptor. Open,
 * Close and Cancel forward to the vault that the constructor or SetVault last set. When Vault is
 * null they do nothing.
 */
using System;
using System.Threading.Tasks;
using Client.Vault;
using Client.Workspace.Factory;
using IO.Path;
using SoldeLor.Cancellation;

namespace Client.Workspace
{
    /// <summary>
    /// A workspace bound to a vault: opening, closing and cancelling go to the vault; without one
    /// they do nothing.
    /// </summary>
    public class ClientWorkspace<WorkspaceType, VaultType> : IClientWorkspace<VaultType>
        where WorkspaceType : class
        where VaultType : class, IClientVault
    {
        protected readonly IClientWorkspaceCreateDescriptor descriptor;
        protected readonly IRelativePathFactory relativePathFactory;

        public Guid ID { get; }
        public string Name => descriptor.Name;
        public string Label => descriptor.Label;
        /// <summary>
        /// SetVault can replace this after construction, so a workspace can start without a vault
        /// and get one later; HasVault tells which case holds.
        /// </summary>
        public VaultType Vault { get; private set; }
        public bool HasVault => Vault != null;

        public ClientWorkspace(Guid id, IClientWorkspaceCreateDescriptor desc, IRelativePathFactory relativePathFactory, VaultType vault)
        {
            ID = id;
            descriptor = desc;
            this.relativePathFactory = relativePathFactory;
            Vault = vault;
        }

        public void SetVault(VaultType vault)
        {
            Vault = vault;
        }

        public virtual async Task Open()
        {
            // With no vault, the method returns a task that is already complete.
            if (Vault != null)
                await Vault.Open();
        }

        public virtual async Task Close()
        {
            if (Vault != null)
                await Vault.Close();
        }

        public virtual void Cancel(CancellationInfo info)
        {
            Vault?.Cancel(info);
        }

        /// <summary>
        /// For example, Name "docs" and Label "Docs" give "Workspace docs (Docs)".
        /// </summary>
        public override string ToString() => "Workspace " + Name + " (" + Label + ")";
    }
}
