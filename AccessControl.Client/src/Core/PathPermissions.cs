using System;
using System.Collections.Generic;
using System.Linq;
using IO.Path;

namespace AccessControl.Path
{
    /// <summary>
    /// The permissions of one workspace in memory: per account, one permission per path, plus
    /// which accounts are logged on. A permission holds for its path and everything below it
    /// until a deeper permission of the same account takes over.
    /// </summary>
    public interface IPathPermissions
    {
        void SetAccountLoggedOnStatus(Guid accountID, bool loggedOn);
        void SetAccountLoggedOnStatus(List<Guid> accountIDs, bool loggedOn);
        void AddPermission(Guid accountID, Permission permission);
        AddOrUpdateResult AddOrUpdatePermission(Guid accountID, Permission permission);
        IEnumerable<PermissionInfo> RemoveAccount(Guid accountID);
        void SetAccountsDirty(List<Guid> accountIDs);
        IEnumerable<Permission> CleanUp();
        IEnumerable<PermissionInfo> GetChildPermissionForPath(IRelativePath path);
        bool HasChildPermissionForPath(IRelativePath path);
        IEnumerable<PermissionInfo> GetPermissions();
        AccessType HighestAccessType(IRelativePath path, SearchOptions options = SearchOptions.Self);
    }

    public class PathPermissions : IPathPermissions
    {
        private readonly object sync = new object();
        private readonly IRelativePathFactory pathFactory;
        private readonly Dictionary<Guid, Dictionary<string, Permission>> accounts = new Dictionary<Guid, Dictionary<string, Permission>>();
        private readonly HashSet<Guid> loggedOn = new HashSet<Guid>();
        private readonly HashSet<Permission> dirty = new HashSet<Permission>();

        public PathPermissions(IRelativePathFactory pathFactory)
        {
            this.pathFactory = pathFactory;
        }

        public void SetAccountLoggedOnStatus(Guid accountID, bool status)
        {
            lock (sync)
            {
                if (status)
                    loggedOn.Add(accountID);
                else
                    loggedOn.Remove(accountID);
            }
        }

        public void SetAccountLoggedOnStatus(List<Guid> accountIDs, bool status)
        {
            foreach (var id in accountIDs)
                SetAccountLoggedOnStatus(id, status);
        }

        /// <summary>
        /// Sets the account's permission on the path, replacing one that is there.
        /// </summary>
        public void AddPermission(Guid accountID, Permission permission)
        {
            lock (sync)
            {
                Paths(accountID)[permission.Path.Key] = permission;
            }
        }

        /// <summary>
        /// Adds, or replaces a different permission on the same path (the stored ID is kept, so
        /// the stored row is the one updated). Either way the path is no longer dirty.
        /// </summary>
        public AddOrUpdateResult AddOrUpdatePermission(Guid accountID, Permission permission)
        {
            lock (sync)
            {
                var paths = Paths(accountID);
                if (!paths.TryGetValue(permission.Path.Key, out var existing))
                {
                    paths[permission.Path.Key] = permission;
                    return new AddOrUpdateResult(AddOrUpdateType.Added, new PermissionInfo(permission));
                }

                dirty.Remove(existing);
                if (existing.SameAs(permission))
                    return AddOrUpdateResult.GetUnchangedResult(new PermissionInfo(existing));

                permission.ID = existing.ID;
                paths[permission.Path.Key] = permission;
                return new AddOrUpdateResult(AddOrUpdateType.Updated, new PermissionInfo(permission));
            }
        }

        public IEnumerable<PermissionInfo> RemoveAccount(Guid accountID)
        {
            lock (sync)
            {
                if (!accounts.TryGetValue(accountID, out var paths))
                    return new List<PermissionInfo>();

                accounts.Remove(accountID);
                foreach (var p in paths.Values)
                    dirty.Remove(p);
                return paths.Values.Select(p => new PermissionInfo(p)).ToList();
            }
        }

        /// <summary>
        /// Marks every permission of these accounts; CleanUp removes those that no update
        /// confirmed since.
        /// </summary>
        public void SetAccountsDirty(List<Guid> accountIDs)
        {
            lock (sync)
            {
                foreach (var id in accountIDs)
                    if (accounts.TryGetValue(id, out var paths))
                        dirty.UnionWith(paths.Values);
            }
        }

        public IEnumerable<Permission> CleanUp()
        {
            lock (sync)
            {
                var removed = dirty.ToList();
                foreach (var p in removed)
                    if (accounts.TryGetValue(p.AccountID, out var paths) && paths.TryGetValue(p.Path.Key, out var stored) && stored == p)
                        paths.Remove(p.Path.Key);
                dirty.Clear();
                return removed;
            }
        }

        public IEnumerable<PermissionInfo> GetChildPermissionForPath(IRelativePath path)
        {
            lock (sync)
            {
                return All().Where(p => IsBelow(p.Path.Key, path.Key)).Select(p => new PermissionInfo(p)).ToList();
            }
        }

        public bool HasChildPermissionForPath(IRelativePath path)
        {
            lock (sync)
            {
                return All().Any(p => IsBelow(p.Path.Key, path.Key));
            }
        }

        public IEnumerable<PermissionInfo> GetPermissions()
        {
            lock (sync)
            {
                return All().Select(p => new PermissionInfo(p)).ToList();
            }
        }

        /// <summary>
        /// The most any counting permission grants on the path: a user's permission counts while
        /// the account is logged on, a LoggedOff one while it is not, an Everyone one always.
        /// With All, permissions below the path count too.
        /// </summary>
        public AccessType HighestAccessType(IRelativePath path, SearchOptions options = SearchOptions.Self)
        {
            lock (sync)
            {
                var highest = AccessType.NoAccess;
                foreach (var paths in accounts.Values)
                {
                    var counting = paths.Values.Where(Counts).ToList();
                    var own = counting.Where(p => p.Path.Key == path.Key || IsBelow(path.Key, p.Path.Key))
                                      .OrderByDescending(p => p.Path.Key.Length)
                                      .FirstOrDefault();
                    if (own != null && own.AccessType > highest)
                        highest = own.AccessType;

                    if (options == SearchOptions.All)
                        foreach (var below in counting.Where(p => IsBelow(p.Path.Key, path.Key)))
                            if (below.AccessType > highest)
                                highest = below.AccessType;
                }
                return highest;
            }
        }

        private bool Counts(Permission p)
        {
            switch (p.AccountType)
            {
                case AccountType.Everyone: return true;
                case AccountType.LoggedOff: return !loggedOn.Contains(p.AccountID);
                default: return loggedOn.Contains(p.AccountID);
            }
        }

        private Dictionary<string, Permission> Paths(Guid accountID)
        {
            if (!accounts.TryGetValue(accountID, out var paths))
                accounts[accountID] = paths = new Dictionary<string, Permission>();
            return paths;
        }

        private IEnumerable<Permission> All() => accounts.Values.SelectMany(p => p.Values);

        /// <summary>
        /// True when key lies strictly below parentKey; everything but the root lies below the
        /// root ("").
        /// </summary>
        private static bool IsBelow(string key, string parentKey)
        {
            if (parentKey == "")
                return key != "";

            return key.Length > parentKey.Length &&
                   key.StartsWith(parentKey, StringComparison.Ordinal) &&
                   (key[parentKey.Length] == '/' || key[parentKey.Length] == '\\');
        }
    }
}
