using System.Collections.Generic;
using System.Linq;
using BelnoZo.Business;
using Client.Ignores;
using Ignores;

namespace Client.Vault.Dashboard
{
    /// <summary>
    /// The client's vaults: one per workspace that has a folder on this machine.
    /// </summary>
    public static class VaultManager
    {
        class DashboardVault : IDashboardVault
        {
            public string Name { get; set; }
            public IIgnores Ignores { get; set; }
        }

        public static IEnumerable<IDashboardVault> GetAll()
        {
            return WorkspaceFactory.getInstance().GetAll()
                .Where(ws => !string.IsNullOrEmpty(LocalReplicaFactory.getInstance().getByWorkspace(ws).CurrentPath))
                .Select(ws => new DashboardVault { Name = ws.Name, Ignores = new ClientIgnores(ws.Name, new SystemIgnores()) })
                .ToList();
        }
    }
}
