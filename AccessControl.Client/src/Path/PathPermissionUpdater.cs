/*
 * Keeps one workspace's in-memory PathPermissions in step with the client database and an optional
 * access filter. Load reads the workspace's rows, fills the set without raising Changed, refreshes
 * logged-on states and applies the filter. Later changes arrive through Update on the caller's
 * thread, or through UpdateDelayed, whose queue hands batches to HandleChanges under a static
 * lock. Each pass marks the touched accounts dirty, adds or updates entries, writes them to the
 * database, removes cleaned-up entries from both places and reapplies the filter. It then reshapes
 * the result with AlterResult and raises Changed if anything remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AccessControl.Access;
using AccessControl.Path;
using DB.Client.UoW;
using DB.Models;
using IO.filesystem;
using IO.filesystem.Settings;
using IO.Path;
using Logging;
using SoldeLor.DB;
using SoldeLor.Utils.Loading;
using Utils.Delay;

namespace AccessControl.Client.Path
{
    public class PathPermissionUpdater : IPathPermissionUpdater, IDisposable, ILoadable
    {
        #region Constant Vars

        private readonly ILog log = LogManager.GetClassLogger(typeof(PathPermissionUpdater));

        #endregion

        #region Member Vars

        private bool disposed;

        private string workspaceName;
        private double delaySeconds;
        private IAccountIDProvider accountIdProvider;
        private IAccessFilter accessFilter;
        private IRelativePathFactory pathFactory;

        /// <summary>
        /// Collects PermissionData from UpdateDelayed; its DelayElapsed event delivers the gathered
        /// batch to OnDelayElapsed, with delaySeconds passed as ProcessChangesDelay.
        /// </summary>
        private DelayedQueueComponent<PermissionData> dataDelay;

        /// <summary>
        /// Static, so delayed batches of every updater in the process run one at a time; Update and
        /// RemoveAccount do not take it.
        /// </summary>
        private static readonly object UpdateLock = new object();

        #endregion

        #region Properties

        public bool IsLoaded { get; private set; }

        public IPathPermissions PathPermissionInstance { get; private set; }

        #endregion

        #region Ctor

        public PathPermissionUpdater(string workspaceName, IRelativePathFactory pathFactory, IAccountIDProvider accountIdProvider, double delaySeconds)
        {
            Initialize(workspaceName, pathFactory, accountIdProvider, delaySeconds);
        }

        #endregion

        #region Event Vars

        public event EventHandler<LoadedEventArgs> Loaded;
        public event EventHandler<PermissionsUpdatedEventArgs> Changed;

        #endregion

        #region Public Structs

        /// <summary>
        /// Pairs the account that owns a permission with its PermissionInfo; the model stored in
        /// the set is Permission.Permission.
        /// </summary>
        public struct PermissionData
        {
            public Guid AccountID;
            public PermissionInfo Permission;
        }

        #endregion

        #region Initialization

        private void Initialize(string workspaceName, IRelativePathFactory pathFactory, IAccountIDProvider accountIdProvider, double delaySeconds)
        {
            this.workspaceName = workspaceName;
            this.pathFactory = pathFactory;
            this.delaySeconds = delaySeconds;
            this.accountIdProvider = accountIdProvider;

            PathPermissionInstance = new PathPermissions(pathFactory);
            dataDelay = new DelayedQueueComponent<PermissionData>{ ProcessChangesDelay = delaySeconds};

            // Runs after dataDelay is created, because Subscribe attaches to its event.
            Subscribe();
        }
      
        /// <summary>
        /// Passes false, so the finalizer only sets the disposed flag and leaves the queue and its
        /// subscription alone.
        /// </summary>
        ~PathPermissionUpdater()
        {
            Dispose(false);
        }

        #endregion

        #region Subscribtion

        private void Subscribe()
        {
            dataDelay.DelayElapsed += OnDelayElapsed;
        }

        private void Unsubscribe()
        {
            dataDelay.DelayElapsed -= OnDelayElapsed;
        }

        #endregion

        #region PathPermissionUpdater implemenetation

        public void ActivateAccessFilter(IPathFactory pathFactory, IFilesystemAccessibility filesystemAccessibility, IFilesystemSyncSettings settings)
        {
            // The filter gets the IPathFactory argument, which shadows the relative path factory
            // field, and a later call replaces the stored filter reference.
            this.accessFilter = new AccessFilter(this.workspaceName, pathFactory, filesystemAccessibility, settings);
        }

        public void Load()
        {
            Load(5);
        }

        /// <summary>
        /// Retries by recursion with no pause between attempts. Load() passes 5: a failing attempt
        /// logs 4 and calls Load(4), down to Load(0), whose failure is logged as an error, so six
        /// attempts are made in all.
        /// </summary>
        private void Load(int pRetries = 5)
        {
            var stopwatch = new Stopwatch();

            try
            {
                stopwatch.Start();
                using (var uow = new ClientRoamingUnitOfWork())
                {
                    uow.Permissions.GetAll().ToList();

                    var workspace = uow.Workspaces.Find(w => w.Name == workspaceName).FirstOrDefault();
                    // Null when no workspace has this name, which leaves the query below with no
                    // matching rows.
                    var workspaceID = workspace?.ID.ToString().ToLower();

                    // Only rows whose WorkspaceID matches the workspace ID, compared
                    // case-insensitively, belong to this updater; a workspace not in the DB has
                    // none.
                    var permissions = (
                        from p in uow.Permissions.Find(p => p.WorkspaceID.ToLower() == workspaceID) 
                        select new ClientPermission(this.pathFactory, p)
                        into permission
                        select new PermissionData { AccountID = permission.AccountID, Permission = new PermissionInfo(permission) }).ToList();
                    
                    SetRange(permissions); // Do not trigger change, on initial load!
                }
                
                // Runs after SetRange so the loaded entries get the provider's current logged-on
                // states before the filter is built.
                UpdateLoggedOnStatus();
                ApplyAccessFilters();

                stopwatch.Stop();
                // Set only on the success path; after the final failed retry it stays false.
                IsLoaded = true;
                Loaded?.Invoke(this,  new LoadedEventArgs(stopwatch.Elapsed, null));
            }
            catch (Exception e)
            {
                if (pRetries > 0)
                {
                    // The decrement happens inside the format call, so the recursive call already
                    // receives the reduced count.
                    log?.Debug(string.Format("Loading PathPermissionsCache failed. Retries left: {0}", pRetries -= 1), e);
                    Load(pRetries);
                }
                else
                {
                    log?.Error($"Error loading PathPermissionsCache. Retries failed", e);
                    // The failure is reported through Loaded instead of being rethrown, so callers
                    // must check the event's exception.
                    Loaded?.Invoke(this, new LoadedEventArgs(stopwatch.Elapsed, e));
                }
            }
        }

        public void SetAccountLoggedOnStatus(Guid accountID, bool status)
        {
            PathPermissionInstance.SetAccountLoggedOnStatus(accountID, status);
            // ApplyAccessFilters rereads both lists from accountIdProvider, so for an account the
            // provider lists, its answer replaces the status just set.
            ApplyAccessFilters();
        }

        public void SetAccountLoggedOnStatus(IEnumerable<Guid> accountIDs, bool status)
        {
            foreach (var accountID in accountIDs)
            {
                PathPermissionInstance.SetAccountLoggedOnStatus(accountID, status);
            }

            ApplyAccessFilters();
        }

        public async Task LoadAsync()
        {
            // Load catches its own exceptions and reports them through Loaded, so the awaited task
            // is normally not the place where load errors show up.
            await Task.Run(() =>
            {
                Load();
            });
        }

        /// <summary>
        /// Adds straight into the set with no database write, no filter refresh and no Changed
        /// event; Load relies on this through SetRange.
        /// </summary>
        public void Set(PermissionData data)
        {
            PathPermissionInstance.AddPermission(data.AccountID, data.Permission.Permission);
        }

        public void SetRange(IEnumerable<PermissionData> dataList)
        {
            foreach (var data in dataList)
            {
                PathPermissionInstance.AddPermission(data.AccountID, data.Permission.Permission);
            }
        }

        public void UpdateDelayed(PermissionData data)
        {
            // Only queued; the work happens later in HandleChanges when the delay elapses.
            dataDelay.AddChange(data);
        }

        public void UpdateDelayed(IEnumerable<PermissionData> dataList)
        {
            foreach (var data in dataList)
            {
                dataDelay.AddChange(data);
            }
        }

        public PermissionUpdateResult RemoveAccount(Guid accountID)
        {
            List<PermissionInfo> removedPermissions = PathPermissionInstance.RemoveAccount(accountID).ToList();
            // IDs are lowercased because RemoveIdsFromDatabase compares them against lowercased
            // row IDs.
            List<string> removeIds = removedPermissions.Select(p => p.Permission.ToEntity().ID.ToLower()).ToList();

            // The filter is refreshed before the rows are deleted, so a database failure leaves
            // memory and filter already without the account.
            ApplyAccessFilters();
            RemoveIdsFromDatabase(removeIds);

            var result =  new PermissionUpdateResult
                {
                    New = new List<PermissionInfo>(),
                    Updated = new List<AddOrUpdateResult>(),
                    Removed = removedPermissions
                };

            // AlterResult may drop removed entries with an empty path key that still have child
            // permissions, and adds their non-empty children as unchanged updates.
            result = AlterResult(result);

            if (ChangesDetected(result))
                Changed?.Invoke(this, new PermissionsUpdatedEventArgs(result));

            return result;
        }

        public PermissionUpdateResult Update(PermissionData data)
        {
            // Runs on the caller's thread without UpdateLock.
            return HandleChanges(new List<PermissionData> { data });
        }

        public PermissionUpdateResult Update(IEnumerable<PermissionData> dataList)
        {
            return HandleChanges(dataList);
        }

        public void ApplyAccessFilters()
        {
            // Statuses are refreshed first so the filter is built from the provider's current
            // logged-on and logged-off sets; with no filter activated, only this refresh happens.
            UpdateLoggedOnStatus();
            accessFilter?.AddFilter(PathPermissionInstance);
        }

        public void RemoveAccessFilters()
        {
            UpdateLoggedOnStatus();
            accessFilter?.RemoveFilter();
        }

        private void UpdateLoggedOnStatus()
        {
            var loggedOnAccountIDs = accountIdProvider.GetLoggedOnAccountIDs().ToList();
            var loggedOffAccountIDs = accountIdProvider.GetLoggedOffAccountIDs().ToList();

            // Logged-off is applied before logged-on, so an account the provider returns in both
            // lists ends up logged on.
            PathPermissionInstance.SetAccountLoggedOnStatus(loggedOffAccountIDs, false);
            PathPermissionInstance.SetAccountLoggedOnStatus(loggedOnAccountIDs, true);
        }

        #endregion

        #region EventHandlers

        private void OnDelayElapsed(object sender, DelayedQueueChangedEventArgs<PermissionData> e)
        {
            lock (UpdateLock)
            {
                HandleChanges(e.Changes);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// The changes sequence is enumerated twice, once for the account list and once for the
        /// loop, so it should be a collection that yields the same items each time.
        /// </summary>
        private PermissionUpdateResult HandleChanges(IEnumerable<PermissionData> changes)
        {
            var addsToDB = new List<DB.Client.Entity.Permission>();
            var updatesToDB = new List<DB.Client.Entity.Permission>();
            var added = new List<PermissionInfo>();
            var updated = new List<AddOrUpdateResult>();

            // Every account in the batch is marked dirty before its permissions are re-added;
            // CleanUpPermissions later removes whatever PathPermissions.CleanUp returns.
            PathPermissionInstance.SetAccountsDirty(GetAllAccountsFromChanges(changes));

            UpdateLoggedOnStatus();

            foreach (var change in changes)
            {
                var addOrUpdateResult = PathPermissionInstance.AddOrUpdatePermission(change.AccountID, change.Permission.Permission);
                // Only Added and Updated results are persisted and reported; any other AddOrUpdate
                // value leaves no trace in the result.
                if (addOrUpdateResult.AddOrUpdate == AddOrUpdateType.Added)
                {
                    // The as cast yields null if ToEntity returns a different entity type.
                    addsToDB.Add(addOrUpdateResult.Info.Permission.ToEntity() as DB.Client.Entity.Permission);
                    added.Add(addOrUpdateResult.Info);
                }
                else if (addOrUpdateResult.AddOrUpdate == AddOrUpdateType.Updated)
                {
                    updatesToDB.Add(addOrUpdateResult.Info.Permission.ToEntity() as DB.Client.Entity.Permission);
                    updated.Add(addOrUpdateResult);
                }
            }

            // Adds and updates are committed together in one unit of work, before and apart from
            // the deletions made by cleanup.
            AddOrUpdateToDatabase(addsToDB, updatesToDB);

            // This also deletes the cleaned-up rows from the database.
            var removedPermissions = CleanUpPermissions().ToList();

            ApplyAccessFilters();

            var result = new PermissionUpdateResult
            {
                New = added,
                Updated = updated,
                Removed = removedPermissions
            };

            result = AlterResult(result);

            if (ChangesDetected(result))
                Changed?.Invoke(this, new PermissionsUpdatedEventArgs(result));

            return result;
        }

        private bool ChangesDetected(PermissionUpdateResult result)
        {
            // True as soon as any of the three lists has an entry; all lists built in this class
            // are non-null.
            if (result.New.Count() == 0 &&
                result.Updated.Count() == 0 &&
                result.Removed.Count() == 0)
                return false;

            return true;
        }

        private List<Guid> GetAllAccountsFromChanges(IEnumerable<PermissionData> changes)
        {
            // Distinct marks an account only once: changes for A, A and B give [A, B].
            return changes.Select(c => c.AccountID).Distinct().ToList();
        }

        /// <summary>
        /// Filters what Changed reports, without touching the set or the database. New and updated
        /// entries are reported only when their Path.Key is non-empty or their AccountType is
        /// LoggedOff or Everyone. Each reported entry also adds every non-empty child permission
        /// under its path to Updated as an unchanged result.
        /// </summary>
        private PermissionUpdateResult AlterResult(PermissionUpdateResult resultToAlter)
        {
            List<PermissionInfo> outNew = new List<PermissionInfo>();
            List<AddOrUpdateResult> outUpdated = new List<AddOrUpdateResult>();
            List<PermissionInfo> outRemoved = new List<PermissionInfo>();

            foreach (var newPermission in resultToAlter.New)
            {
                if (!String.IsNullOrEmpty(newPermission.Path.Key) ||
                    newPermission.AccountType == AccountType.LoggedOff ||
                    newPermission.AccountType == AccountType.Everyone)
                {
                    var childPermissions = PathPermissionInstance.GetChildPermissionForPath(newPermission.Path).ToList();
                    foreach (var childPermission in childPermissions)
                    {
                        if (childPermission.IsEmpty)
                        {
                            continue;
                        }
                        outUpdated.Add(AddOrUpdateResult.GetUnchangedResult(childPermission));
                    }

                    // A new entry with an empty key and any other account type is dropped from the
                    // report, though it stays stored and persisted.
                    outNew.Add(newPermission);
                }
            }

            foreach (var updatedPermission in resultToAlter.Updated)
            {
                if (!String.IsNullOrEmpty(updatedPermission.Info.Path.Key) ||
                    updatedPermission.Info.AccountType == AccountType.LoggedOff ||
                    updatedPermission.Info.AccountType == AccountType.Everyone)
                {
                    var childPermissions = PathPermissionInstance.GetChildPermissionForPath(updatedPermission.Info.Path).ToList();
                    foreach (var childPermission in childPermissions)
                    {
                        if (childPermission.IsEmpty)
                        {
                            continue;
                        }
                        outUpdated.Add(AddOrUpdateResult.GetUnchangedResult(childPermission));
                    }

                    outUpdated.Add(updatedPermission);
                }
            }

            foreach (var removedPermission in resultToAlter.Removed)
            {
                // Checked after the entry has left the set, so a removal with an empty key is
                // reported only when no child permissions remain under its path.
                if (!String.IsNullOrEmpty(removedPermission.Path.Key) ||
                    !PathPermissionInstance.HasChildPermissionForPath(removedPermission.Path))
                {
                    outRemoved.Add(removedPermission);
                    var childPermissions = PathPermissionInstance.GetChildPermissionForPath(removedPermission.Path).ToList();
                    foreach (var childPermission in childPermissions)
                    {
                        if (childPermission.IsEmpty)
                        {
                            continue;
                        }
                        outUpdated.Add(AddOrUpdateResult.GetUnchangedResult(childPermission));
                    }
                }
            }

            return new PermissionUpdateResult
            {
                New = outNew,
                Updated = outUpdated,
                Removed = outRemoved
            };
        }

        public IEnumerable<PermissionInfo> CleanUpPermissions()
        {
            // Select is deferred, so each enumeration of removedPermissions builds new
            // PermissionInfo objects from the CleanUp result.
            IEnumerable<PermissionInfo> removedPermissions = PathPermissionInstance.CleanUp().Select(p => new PermissionInfo(p));

            List<string> removeIds = removedPermissions.Select(p => p.Permission.ToEntity().ID.ToLower()).ToList();

            // Remove permissions from database
            RemoveIdsFromDatabase(removeIds);

            return removedPermissions;
        }
        #endregion

        #region Database Methods

        /// <summary>
        /// Both lists go through one unit of work and are saved by Complete; empty lists still open
        /// and complete one.
        /// </summary>
        protected virtual void AddOrUpdateToDatabase(List<DB.Client.Entity.Permission> adds, List<DB.Client.Entity.Permission> updates)
        {
            using (var uow = new ClientRoamingUnitOfWork())
            {
                uow.Permissions.AddRange(adds);
                uow.Permissions.UpdateRange(updates);

                uow.Complete();
            }
        }


        /// <summary>
        /// Expects lowercase IDs and matches them against each row's lowercased ID; an empty list
        /// matches nothing.
        /// </summary>
        protected virtual void RemoveIdsFromDatabase(List<string> ids)
        {
            using (var uow = new ClientRoamingUnitOfWork())
            {
                var permissionsToRemove = uow.Permissions.Find(p => ids.Any(rp => rp == p.ID.ToLower())).ToList();
                uow.Permissions.RemoveRange(permissionsToRemove);

                uow.Complete();
            }
        }

        #endregion
        #region IDispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Guarded by disposed, so repeated calls do nothing; only an explicit Dispose detaches
        /// from and disposes the queue, and the access filter is left as it is.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Unsubscribe();
                    dataDelay.Dispose();
                }

                disposed = true;
            }
        }

        #endregion
    }
}
