using System;
using DB.Models;
using IO.Path;

namespace AccessControl
{
    /// <summary>
    /// Access level of a permission, lowest first, so a higher value grants more.
    /// </summary>
    public enum AccessType
    {
        NoAccess,
        Read,
        ReadAndWrite
    }

    /// <summary>
    /// Who a permission applies to: one account, that account while it is logged off, or
    /// everyone.
    /// </summary>
    public enum AccountType
    {
        User,
        LoggedOff,
        Everyone
    }

    /// <summary>
    /// Which permissions count for a path: the path's own (inherited from the nearest parent with
    /// a permission), or those of everything below it as well.
    /// </summary>
    public enum SearchOptions
    {
        Self,
        All
    }

    /// <summary>
    /// The permission of one account on one path of one workspace.
    /// </summary>
    public abstract class Permission
    {
        public string ID { get; set; }
        public IRelativePath Path { get; set; }
        public Guid AccountID { get; set; }
        public Guid WorkspaceID { get; set; }
        public AccessType AccessType { get; set; }
        public AccountType AccountType { get; set; }
        public bool AllowWidget { get; set; }
        public bool AllowInvite { get; set; }
        public bool AllowFolderLink { get; set; }
        public bool AllowEmail2Folder { get; set; }

        public abstract IEntity ToEntity();

        /// <summary>
        /// True when both grant the same on the same path; the ID does not count.
        /// </summary>
        public bool SameAs(Permission other)
        {
            return other != null &&
                   Path?.Key == other.Path?.Key &&
                   AccountID == other.AccountID &&
                   WorkspaceID == other.WorkspaceID &&
                   AccessType == other.AccessType &&
                   AccountType == other.AccountType &&
                   AllowWidget == other.AllowWidget &&
                   AllowInvite == other.AllowInvite &&
                   AllowFolderLink == other.AllowFolderLink &&
                   AllowEmail2Folder == other.AllowEmail2Folder;
        }
    }

    /// <summary>
    /// A permission as reported in results; empty when it wraps no permission.
    /// </summary>
    public class PermissionInfo
    {
        public Permission Permission { get; private set; }

        public PermissionInfo(Permission permission)
        {
            Permission = permission;
        }

        public IRelativePath Path => Permission?.Path;
        public AccountType AccountType => Permission?.AccountType ?? AccountType.User;
        public bool IsEmpty => Permission == null;
    }

    public enum AddOrUpdateType
    {
        Added,
        Updated,
        Unchanged
    }

    public class AddOrUpdateResult
    {
        public AddOrUpdateType AddOrUpdate { get; private set; }
        public PermissionInfo Info { get; private set; }

        public AddOrUpdateResult(AddOrUpdateType addOrUpdate, PermissionInfo info)
        {
            AddOrUpdate = addOrUpdate;
            Info = info;
        }

        public static AddOrUpdateResult GetUnchangedResult(PermissionInfo info)
        {
            return new AddOrUpdateResult(AddOrUpdateType.Unchanged, info);
        }
    }

    /// <summary>
    /// The accounts known on this machine, split by whether they are logged on now.
    /// </summary>
    public interface IAccountIDProvider
    {
        System.Collections.Generic.IEnumerable<Guid> GetLoggedOnAccountIDs();
        System.Collections.Generic.IEnumerable<Guid> GetLoggedOffAccountIDs();
    }
}
