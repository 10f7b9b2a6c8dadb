using System;

namespace Workspace.Factory
{
    public interface IWorkspaceFactory<WorkspaceType, VaultType, DescriptorType>
    {
        /// <summary>
        /// The workspace for the descriptor (stored or linked as the factory does it); null when
        /// it could not be made.
        /// </summary>
        WorkspaceType CreateWorkspace(Guid ID, DescriptorType desc);
    }

    public abstract class WorkspaceFactory<WorkspaceType, VaultType, DescriptorType> : IWorkspaceFactory<WorkspaceType, VaultType, DescriptorType>
    {
        public abstract WorkspaceType CreateWorkspace(Guid ID, DescriptorType desc);
    }
}
