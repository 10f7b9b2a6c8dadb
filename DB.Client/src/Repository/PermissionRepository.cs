using System.Collections.Generic;
using System.Linq;
using DB.Data;
using DB.Client.Entity;

namespace DB.Client.Repository
{
    using Account = Entity.Account;
    using Workspace = Entity.Workspace;

    /// <summary>
    /// Path permissions of the roaming store.
    /// </summary>
    public class PermissionRepository : global::DB.Repository.Repository<Permission>
    {
        public PermissionRepository(IBraberiaContext context) : base(context)
        {
        }

        /// <summary>
        /// For each path of the workspace, the permission of the given accounts with the highest
        /// access (ReadAndWrite over Read over anything else). IDs are compared without regard to
        /// case.
        /// </summary>
        public List<Permission> GetHighestPermissionsForWorkspaceAndAccounts(Workspace workspace, List<Account> accounts)
        {
            string workspaceId = workspace.ID.ToLower();
            var accountIds = new HashSet<string>(accounts.Select(a => a.ID.ToLower()));
            return Find(p => p.WorkspaceID.ToLower() == workspaceId)
                .Where(p => p.AccountID != null && accountIds.Contains(p.AccountID.ToLower()))
                .GroupBy(p => p.Path)
                .Select(g => g.OrderByDescending(p => AccessRank(p.AccessType)).First())
                .ToList();
        }

        private static int AccessRank(string accessType)
        {
            switch (accessType)
            {
                case "ReadAndWrite": return 2;
                case "Read": return 1;
                default: return 0;
            }
        }
    }
}
