/*
 * Builds the service workspaces that the container hands out for the workspace factory interface,
 * giving each one Windows-style relative paths.
 */
using Client.Workspace;
using Client.Workspace.Factory;
using Client.Vault.Service;
using IO.filesystem.windows.Path;
using Service.Workspace;
using System;
using Workspace.Factory;

namespace Service.Runtime.Business.Factories
{
    public class ServiceWorkspaceFactory : WorkspaceFactory<IServiceWorkspace<IServiceVault>, IServiceVault, IClientWorkspaceCreateDescriptor>
    {
        public override IServiceWorkspace<IServiceVault> CreateWorkspace(Guid ID, IClientWorkspaceCreateDescriptor vaultDescriptor)
        {
            // Each call passes the caller's ID and descriptor along with its own new
            // WindowsRelativePathFactory.
            return Service.Workspace.ServiceWorkspace<IServiceWorkspace<IServiceVault>, IServiceVault>.Create(ID, new WindowsRelativePathFactory(), vaultDescriptor);
        }


    }
}
