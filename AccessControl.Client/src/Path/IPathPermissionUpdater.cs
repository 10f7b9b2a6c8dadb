/*
 * Declares the operations of a per-workspace permission updater. In PathPermissionUpdater, Set and
 * SetRange only fill the in-memory set. Update also persists and raises Changed, and UpdateDelayed
 * queues the data for a later batched pass of the same work.
 */
using System;
using System.Collections.Generic;
using IO.filesystem;
using IO.filesystem.Settings;
using IO.Path;
using SoldeLor.Utils.Loading;
using AccessControl.Path;

namespace AccessControl.Client.Path
{
    public interface IPathPermissionUpdater
    {
        event EventHandler<PermissionsUpdatedEventArgs> Changed;

        IPathPermissions PathPermissionInstance { get; }

        void ApplyAccessFilters();
        void RemoveAccessFilters();
        /// <summary>
        /// Until this is called the updater has no access filter, and ApplyAccessFilters and
        /// RemoveAccessFilters only refresh logged-on status.
        /// </summary>
        void ActivateAccessFilter(IPathFactory pathFactory, IFilesystemAccessibility filesystemAccessibility, IFilesystemSyncSettings settings);
        IEnumerable<PermissionInfo> CleanUpPermissions();
        void Set(PathPermissionUpdater.PermissionData data);
        PermissionUpdateResult RemoveAccount(Guid accountID);
        void SetAccountLoggedOnStatus(Guid accountID, bool status);
        void SetAccountLoggedOnStatus(IEnumerable<Guid> accountIDs, bool status);
        void SetRange(IEnumerable<PathPermissionUpdater.PermissionData> dataList);
        PermissionUpdateResult Update(IEnumerable<PathPermissionUpdater.PermissionData> dataList);
        PermissionUpdateResult Update(PathPermissionUpdater.PermissionData data);
        void UpdateDelayed(IEnumerable<PathPermissionUpdater.PermissionData> dataList);
        void UpdateDelayed(PathPermissionUpdater.PermissionData data);
    }
}
