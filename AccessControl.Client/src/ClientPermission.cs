/*
 * Converts a client database permission row, whose fields are all strings, into the typed
 * Permission model and back again. The constructor parses each column into Guid, enum and bool
 * values. ToEntity writes the same properties back as strings, and the Status column carries the
 * AccountType name in both directions.
 */
using System;
using AccessControl;
using DB.Models;
using IO.Path;
using SoldeLor.DB;
using SoldeLor.Utils;

namespace AccessControl.Client
{
    public class ClientPermission : Permission
    {
        public ClientPermission(IRelativePathFactory pathFactory, DB.Client.Entity.Permission permissionEntity)
        {
            ID = permissionEntity.ID;
            Path = pathFactory.Create(permissionEntity.Path);
            // new Guid throws when either ID column is null or malformed, so one bad row aborts
            // construction.
            AccountID = new Guid(permissionEntity.AccountID);
            WorkspaceID = new Guid(permissionEntity.WorkspaceID);
            // Enum.Parse is case-sensitive here and throws on a name the enum lacks.
            AccessType = (AccessType)Enum.Parse(typeof(AccessType), permissionEntity.AccessType);
            AccountType = (AccountType)Enum.Parse(typeof(AccountType), permissionEntity.Status);

            bool allowWidget;
            // TryParse accepts true or false in any letter case and fails on null or other text,
            // so an unreadable flag becomes false instead of throwing.
            if (!Boolean.TryParse(permissionEntity.AllowWidget, out allowWidget))
                allowWidget = false;

            bool allowInvite;
            if (!Boolean.TryParse(permissionEntity.AllowInvite, out allowInvite))
                allowInvite = false;

            bool allowFolderLink;
            if (!Boolean.TryParse(permissionEntity.AllowFolderLink, out allowFolderLink))
                allowFolderLink = false;

            bool allowEmail2Folder;
            if (!Boolean.TryParse(permissionEntity.AllowEmail2Folder, out allowEmail2Folder))
                allowEmail2Folder = false;

            AllowWidget = allowWidget;
            AllowInvite = allowInvite;
            AllowFolderLink = allowFolderLink;
            AllowEmail2Folder = allowEmail2Folder;
        }

        public override IEntity ToEntity()
        {
            DB.Client.Entity.Permission permission = new DB.Client.Entity.Permission();
            permission.ID = ID;
            permission.AccountID = AccountID.ToString();
            permission.WorkspaceID = WorkspaceID.ToString();
            permission.Path = Path.Path.ToString();
            permission.AllowWidget = AllowWidget.ToString();
            permission.AllowFolderLink = AllowFolderLink.ToString();
            permission.AllowInvite = AllowInvite.ToString();
            permission.AllowEmail2Folder = AllowEmail2Folder.ToString();
            permission.Status = AccountType.ToString();
            permission.AccessType = AccessType.ToString();

            return permission;
        }
    }
}
