using System;
using Client.Settings;
using Client.Vault.Status;

namespace Client.Workspace.Factory
{
    /// <summary>
    /// What a client workspace is created or linked from. The URLs are given by the controller;
    /// when none is given the factory fills them from the stored workspace.
    /// </summary>
    public interface IClientWorkspaceCreateDescriptor
    {
        string Name { get; }
        string Label { get; }
        ISettings Settings { get; }
        VaultType ImportType { get; set; }
        Uri StorageApiUrl { get; set; }
        Uri WebDAVUrl { get; set; }
        bool Email2FolderOnlyAllowTeamMembers { get; }
    }

    public class ClientWorkspaceCreateDescriptor : IClientWorkspaceCreateDescriptor
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public ISettings Settings { get; set; }
        public VaultType ImportType { get; set; } = VaultType.New;
        public Uri StorageApiUrl { get; set; }
        public Uri WebDAVUrl { get; set; }
        public bool Email2FolderOnlyAllowTeamMembers { get; set; }
    }
}
