using System;
using System.Collections.Generic;
using System.Linq;
using AccessControl.Client.Path;
using DB.Client.UoW;
using Logging;
using SoldeLor.Utils.Loading;

namespace AccessControl.Client
{
    /// <summary>
    /// The feed from the controller: GetPermissions' answer for one account on one workspace
    /// goes into that workspace's updater (memory and roaming DB).
    /// </summary>
    public partial class PermissionManager
    {
        private static readonly ILog feedLog = LogManager.GetClassLogger(typeof(PermissionManager));

        /// <summary>
        /// Creates the workspace's updater when there is none (loaded from the DB first, so
        /// stored rows are updated rather than added twice) and applies the answer: the account's
        /// permissions become exactly those given, and an empty answer removes them all. A
        /// workspace missing from the roaming DB changes nothing.
        /// </summary>
        public PermissionUpdateResult UpdatePermissions(string workspaceName, IAccountIDProvider accountIDProvider, Guid accountID,
                                                        IEnumerable<API.Permission.Permission> permissions)
        {
            var updater = CreatePermissionUpdaterIfNotExists(workspaceName, accountIDProvider, 2);
            if (updater is ILoadable loadable && !loadable.IsLoaded)
                loadable.Load();

            string workspaceID;
            using (var uow = new ClientRoamingUnitOfWork())
            {
                workspaceID = uow.Workspaces.Find(w => w.Name == workspaceName).FirstOrDefault()?.ID.ToString();
            }

            if (workspaceID == null)
            {
                feedLog.Error($"Permissions for unknown workspace {workspaceName} were not stored");
                return new PermissionUpdateResult { New = new List<PermissionInfo>(), Updated = new List<AddOrUpdateResult>(), Removed = new List<PermissionInfo>() };
            }

            var data = permissions.Select(p => new PathPermissionUpdater.PermissionData
            {
                AccountID = accountID,
                Permission = new PermissionInfo(new ClientPermission(pathFactory, new DB.Client.Entity.Permission
                {
                    ID = Guid.NewGuid().ToString(),
                    AccountID = accountID.ToString(),
                    WorkspaceID = workspaceID,
                    Path = p.RelativePath,
                    AccessType = p.AccessType,
                    Status = p.Status,
                    AllowWidget = p.AllowWidget.ToString(),
                    AllowInvite = p.AllowInvite.ToString(),
                    AllowFolderLink = p.AllowFolderLink.ToString(),
                    AllowEmail2Folder = p.AllowEmail2Folder.ToString()
                }))
            }).ToList();

            return data.Count == 0 ? updater.RemoveAccount(accountID) : updater.Update(data);
        }
    }
}
