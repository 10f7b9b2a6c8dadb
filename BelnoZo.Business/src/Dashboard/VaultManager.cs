using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelnoZo.Branding;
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

        /// <summary>
        /// The vaults keep their user ignores under the local application-data folder of the
        /// brand unless a folder is set.
        /// </summary>
        public static IEnumerable<IDashboardVault> GetAll()
        {
            if (ClientIgnores.StoreDirectory == null)
            {
                ClientIgnores.StoreDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandSettings.AppName, "Ignores");
            }
            return WorkspaceFactory.getInstance().GetAll()
                .Where(ws => !string.IsNullOrEmpty(LocalReplicaFactory.getInstance().getByWorkspace(ws).CurrentPath))
                .Select(ws => new DashboardVault { Name = ws.Name, Ignores = new ClientIgnores(ws.Name, new SystemIgnores()) })
                .ToList();
        }
    }
}
