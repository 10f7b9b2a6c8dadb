/*
 * Mirrors the sync client's state into the shell extension's database so the shell can draw
 * overlays: workspaces with their sync status and mount point, per-path statuses, ignore patterns
 * and the AllowFolderSync setting. Each method picks its store by platform: on Windows it opens a
 * fresh ShellDataContext and disposes it when done, and elsewhere it uses the shared
 * ShellDataContextOSX.Instance. The constructor must run first, because it initializes the chosen
 * store and then seeds the ignore rows. Each method other than the constructor catches and
 * discards exceptions, so callers never see a failure. Only SetPathStatus is serialized by a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shell.Overlay;
using BelnoZo.Business;
using ShellExtension.Data;
using Client.Vault.Dashboard;
using Ignores;
using Client.Ignores;
using Utils;
using Workspace = BelnoZo.Business.Workspace;

namespace Shell
{
    class DBWriter
    {
        /// <summary>
        /// Taken only by SetPathStatus; no other method locks it, so they do not wait on each other
        /// or on path status writes.
        /// </summary>
        readonly object updateStatusLock = new object();

        /// <summary>
        /// Runs once per instance, initializes the platform store, then syncs ignore rows; Init is
        /// not inside a try, so a failure there propagates to the caller.
        /// </summary>
        public DBWriter()
        {
            if (CurrentEnvironment.Platform == OSPlatform.Windows)
            {
                // The store is initialized from the database and create-script paths before the
                // context below is opened.
                ShellDataContext.Init(Settings.ShellDBPath, Settings.ShellDBCreateScriptPath);
                using (var objShellContext = new ShellDataContext())
                {
                    // Seeds the AllowFolderSync row from the current setting as text;
                    // UpdateSetting later edits this row only when it already exists.
                    objShellContext.ShellSetting.Add(new ShellExtension.Data.ShellSetting { Name = "AllowFolderSync", Value = Settings.AllowFolderSync.ToString() });
                    objShellContext.SaveChanges();
                }
            }
            else
            {
                // No setting row is added on this branch, so UpdateSetting changes nothing here
                // unless the store already holds an AllowFolderSync row.
                ShellDataContextOSX.Init(Settings.ShellDBPath, Settings.ShellDBCreateScriptPath);
            }

            // Called after Init so the ignore queries run against an initialized store.
            SetIgnores();
        }

        /// <summary>
        /// Applies a batch of path overlays for one workspace in one save: rows whose overlay is
        /// InSync or None are removed, and all other paths are updated or inserted.
        /// </summary>
        internal void SetPathStatus(Workspace pWorkspace, Dictionary<string, Overlay.Overlay> pStatuses)
        {
            // the ShellContext is not thread safe which is the reason for the lock
            lock (updateStatusLock)
            {
                try
                {
                    if (CurrentEnvironment.Platform == OSPlatform.Windows)
                    {
                        using (var objShellContext = new ShellDataContext())
                        {
                            // The row found here is used only for its Name, which matches
                            // pWorkspace.Name.
                            var objShellWS = objShellContext.Workspace.SingleOrDefault(ws => ws.Name == pWorkspace.Name);
                            // InSync and None mean no overlay, so those paths get no stored row
                            // and any existing one is deleted.
                            var deleteStatus = pStatuses.Where(s => s.Value == Overlay.Overlay.InSync || s.Value == Overlay.Overlay.None);

                            // first delete the InSync and such statuses
                            IEnumerable<string> pathsToDelete = deleteStatus.Select(x => x.Key);

                            // Scoped to this workspace, so the same path stored under another
                            // workspace is left alone.
                            var existingPathsToDelete = objShellContext.PathStatus.Where(ps => ps.WorkspaceID == objShellWS.Name && pathsToDelete.Contains(ps.SyncPath));

                            // The removal is only staged; it is written by the single SaveChanges
                            // below, together with the updates and inserts.
                            objShellContext.PathStatus.RemoveRange(existingPathsToDelete);

                            // add or update all other statuses
                            var leftPathStatuses = pStatuses.Except(deleteStatus);
                            // Dictionary keys are unique, so a path is either in the delete set or
                            // in this set, never both.
                            IEnumerable<string> pathsToAddOrUpdate = leftPathStatuses.Select(x => x.Key);
                            var existingPaths = objShellContext.PathStatus.Where(ps => ps.WorkspaceID == objShellWS.Name && pathsToAddOrUpdate.Contains(ps.SyncPath));
                            var existingPathsAsStringList = existingPaths.Select(ps => ps.SyncPath);

                            // Rows already stored for the remaining paths get their status
                            // overwritten in place.
                            foreach (var existingPath in existingPaths)
                            {
                                // The Overlay value is mapped by member name, so its name must
                                // also name a Status member; otherwise Enum.Parse throws and the
                                // catch ends the call before SaveChanges.
                                existingPath.SyncPathStatus = (Status)Enum.Parse(typeof(Status), pStatuses[existingPath.SyncPath].ToString());
                            }

                            // Example: with statuses {a: InSync, b: X, c: X} and stored rows for a
                            // and b, the a row is removed, b is updated to X, and c is the only
                            // missing path, so one row is inserted.
                            var missingPaths = pathsToAddOrUpdate.Except(existingPathsAsStringList);

                            foreach (var missingPath in missingPaths)
                            {
                                var objPathStatus = new PathStatus();
                                objPathStatus.WorkspaceID = objShellWS.Name;
                                objPathStatus.SyncPath = missingPath;
                                objPathStatus.SyncPathStatus = (Status)Enum.Parse(typeof(Status), pStatuses[missingPath].ToString());
                                objShellContext.PathStatus.Add(objPathStatus);
                            }

                            // Deletes, updates and inserts are all committed here; if anything
                            // above throws, nothing is saved because the context is disposed
                            // first.
                            objShellContext.SaveChanges();
                        }
                    }
                    else
                    {
                        // Same steps as the Windows branch, run on the shared instance instead of
                        // a per-call context.
                        var objShellContext = ShellDataContextOSX.Instance;

                        var objShellWS = objShellContext.Workspaces.SingleOrDefault(ws => ws.Name == pWorkspace.Name);
                        var deleteStatus = pStatuses.Where(s => s.Value == Overlay.Overlay.InSync || s.Value == Overlay.Overlay.None);

                        // first delete the InSync and such statuses
                        IEnumerable<string> pathsToDelete = deleteStatus.Select(x => x.Key);

                        var existingPathsToDelete = objShellContext.PathStatuses.Where(ps => ps.WorkspaceID == objShellWS.Name && pathsToDelete.Contains(ps.SyncPath));

                        objShellContext.PathStatuses.RemoveRange(existingPathsToDelete);

                        // add or update all other statuses
                        var leftPathStatuses = pStatuses.Except(deleteStatus);
                        IEnumerable<string> pathsToAddOrUpdate = leftPathStatuses.Select(x => x.Key);
                        var existingPaths = objShellContext.PathStatuses.Where(ps => ps.WorkspaceID == objShellWS.Name && pathsToAddOrUpdate.Contains(ps.SyncPath));
                        var existingPathsAsStringList = existingPaths.Select(ps => ps.SyncPath);

                        foreach (var existingPath in existingPaths)
                        {
                            existingPath.SyncPathStatus = (Status)Enum.Parse(typeof(Status), pStatuses[existingPath.SyncPath].ToString());
                        }

                        var missingPaths = pathsToAddOrUpdate.Except(existingPathsAsStringList);

                        foreach (var missingPath in missingPaths)
                        {
                            // New rows come from the set's Create method rather than a
                            // constructor, then get the same fields as on Windows.
                            var objPathStatus = objShellContext.PathStatuses.Create();
                            objPathStatus.WorkspaceID = objShellWS.Name;
                            objPathStatus.SyncPath = missingPath;
                            objPathStatus.SyncPathStatus = (Status)Enum.Parse(typeof(Status), pStatuses[missingPath].ToString());
                            objShellContext.PathStatuses.Add(objPathStatus);
                        }

                        // One save commits the whole batch for this branch as well.
                        objShellContext.SaveChanges();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reconciles the stored ignore rows with the system patterns and the active user patterns
        /// of every vault. It adds missing patterns and removes stored user rows that are no longer
        /// wanted.
        /// </summary>
        internal void SetIgnores()
        {
            var lstNewIgnores = new List<ShellExtension.Data.Ignore>();
            var lstOldIgnores = new List<ShellExtension.Data.Ignore>();

            var uIgnores = new List<IUserIgnore>(); 

            // User ignores from every vault are gathered first, both active and inactive.
            foreach (IDashboardVault dbv in VaultManager.GetAll())
            {
                uIgnores.AddRange(dbv.Ignores.GetUserIgnores());
            }

            // Only active ignores whose workspace's local replica is not a DirectServerLink become
            // insert candidates, tagged with the workspace name.
            uIgnores.ForEach(ui =>
            {
                if (ui.Active)
                {
                    Workspace ws = WorkspaceFactory.getInstance().GetObject(ui.WorkspaceID);
                    if (!LocalReplicaFactory.getInstance().getByWorkspace(ws).DirectServerLink)
                    {
                        lstNewIgnores.Add(new ShellExtension.Data.Ignore { Pattern = ui.Pattern, WorkspaceID = ws.Name});
                    }
                }
                else
                {
                    Workspace ws = WorkspaceFactory.getInstance().GetObject(ui.WorkspaceID);
                    if (!LocalReplicaFactory.getInstance().getByWorkspace(ws).DirectServerLink)
                    {
                    }
                }
            });

            try
            {
                if (CurrentEnvironment.Platform == OSPlatform.Windows)
                {
                    using (var objShellContext = new ShellDataContext())
                    {
                        // A snapshot of all stored rows; the steps below match against it by
                        // pattern.
                        var existingIgnores = objShellContext.Ignore.ToList();

                        // System patterns are de-duplicated and stored with an empty WorkspaceID,
                        // which marks them as system rows.
                        var lstSystemIgnores = SystemIgnoresProvider.GetAll().Select(si => si.FSWatcherPattern).Distinct()
                                                                    .Select(pt => new ShellExtension.Data.Ignore { Pattern = pt, WorkspaceID = "" }).ToList();
                        // Built from all active user ignores, including DirectServerLink
                        // workspaces, and used only to decide which stored user rows stay.
                        var lstUserIgnores = uIgnores.Where(i => i.Active).Select(i => new ShellExtension.Data.Ignore(WorkspaceFactory.getInstance().GetObject(i.WorkspaceID).Name, i.Pattern)).ToList();
                        // Stored user rows that no longer match any active user pattern are the
                        // removal candidates; system rows, with an empty WorkspaceID, never are.
                        var lstOldUserIgnores = existingIgnores.Where(ei => !string.IsNullOrEmpty(ei.WorkspaceID)).Except(lstUserIgnores).ToList();

                        lstOldIgnores.AddRange(lstOldUserIgnores);
                        // After this line the list holds every insert candidate, both system and
                        // user.
                        lstSystemIgnores.AddRange(lstNewIgnores);
                        // Matching is by Pattern alone, so a candidate is dropped if any stored
                        // row, from any workspace or the system, has the same pattern.
                        lstSystemIgnores.RemoveAll(i => existingIgnores.Any(ei => ei.Pattern.Equals(i.Pattern)));
                        // A candidate whose pattern is also being removed is not inserted, so the
                        // same pattern is never both added and deleted.
                        lstSystemIgnores.RemoveAll(i => lstOldIgnores.Any(ei => ei.Pattern.Equals(i.Pattern)));
                        // Only removals whose pattern is present in the snapshot are kept.
                        lstOldIgnores.RemoveAll(oi => !existingIgnores.Any(ei => ei.Pattern.Equals(oi.Pattern)));

                        // Example: stored rows ("", *.tmp) and (WS1, foo), system patterns *.tmp
                        // and *.bak, and an active user pattern bar for WS1; *.tmp is already
                        // stored, so *.bak and bar are inserted, and foo is removed if it compares
                        // unequal to every active user ignore.
                        objShellContext.Ignore.AddRange(lstSystemIgnores);
                        objShellContext.Ignore.RemoveRange(lstOldIgnores);
                        
                        objShellContext.SaveChanges();
                    }
                }
                else
                {
                    // Same reconciliation as on Windows, run on the shared instance.
                    var objShellContext = ShellDataContextOSX.Instance;

                    var existingIgnores = objShellContext.Ignores.ToList();

                    var lstSystemIgnores = SystemIgnoresProvider.GetAll().Select(si => si.FSWatcherPattern).Distinct()
                                                                .Select(pt => new ShellExtension.Data.Ignore { Pattern = pt, WorkspaceID = "" }).ToList();
                    var lstUserIgnores = uIgnores.Where(i => i.Active).Select(i => new ShellExtension.Data.Ignore(WorkspaceFactory.getInstance().GetObject(i.WorkspaceID).Name, i.Pattern)).ToList();
                    var lstOldUserIgnores = existingIgnores.Where(ei => !string.IsNullOrEmpty(ei.WorkspaceID)).Except(lstUserIgnores).ToList();

                    lstOldIgnores.AddRange(lstOldUserIgnores);
                    lstSystemIgnores.AddRange(lstNewIgnores);
                    lstSystemIgnores.RemoveAll(i => existingIgnores.Any(ei => ei.Pattern.Equals(i.Pattern)));
                    lstSystemIgnores.RemoveAll(i => lstOldIgnores.Any(ei => ei.Pattern.Equals(i.Pattern)));
                    lstOldIgnores.RemoveAll(oi => !existingIgnores.Any(ei => ei.Pattern.Equals(oi.Pattern)));

                    objShellContext.Ignores.AddRange(lstSystemIgnores);
                    objShellContext.Ignores.RemoveRange(lstOldIgnores);

                    objShellContext.SaveChanges();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates or refreshes the stored row for a workspace: an existing row gets the
        /// workspace's current sync status, and a missing row is created as InSync with the local
        /// replica's path as mount point.
        /// </summary>
        internal void UpdateWorkspace(Workspace pWorkspace)
        {
            try
            {
                if (CurrentEnvironment.Platform == OSPlatform.Windows)
                {
                    using (var objShellContext = new ShellDataContext())
                    {
                        try
                        {
                            // see if we already have a workspace
                            var ws = objShellContext.Workspace.SingleOrDefault(w => pWorkspace.Name == w.Name);

                            if (ws != null)
                            {
                                // the workspace already exists - update it
                                Status newStatus = (Status)Enum.Parse(typeof(Status), OverlayConverter.Get(pWorkspace.SyncStatus).ToString());
                                // The status comes from OverlayConverter's overlay for the sync
                                // status, parsed into Status by name; the row is touched only when
                                // that value differs.
                                if (ws.WorkspaceStatus != newStatus)
                                {
                                    // update only if needed
                                    ws.WorkspaceStatus = newStatus;

                                    // Remove fresh import as soon as the bundle is in sync.
                                    if (ws.IsFreshImport && (newStatus == Status.InSync))
                                    {
                                        ws.IsFreshImport = false;
                                    }
                                }
                            }
                            else
                            {
                                // the workspace does not exist - create it
                                LocalReplica lre = LocalReplicaFactory.getInstance().getByWorkspace(pWorkspace);

                                // a server only workspace gets no overlay in the shell
                                if (!String.IsNullOrEmpty(lre.CurrentPath))
                                {
                                    // Reached only when the local replica has a CurrentPath, so a
                                    // server-only workspace gets no row and no overlay.
                                    ws = new ShellExtension.Data.Workspace();
                                    ws.Name = pWorkspace.Name;
                                    ws.WorkspaceStatus = Status.InSync;
                                    ws.MountPoint = lre.CurrentPath;

                                    objShellContext.Workspace.Add(ws);
                                }
                            }
                        }
                        catch
                        {
                        }

                        // Runs even if the inner block threw, committing whatever was staged
                        // before the exception.
                        objShellContext.SaveChanges();
                    }
                }
                else
                {
                    // Same update-or-create logic on the shared instance.
                    var objShellContext = ShellDataContextOSX.Instance;

                    try
                    {
                        // see if we already have a workspace
                        var ws = objShellContext.Workspaces.SingleOrDefault(w => pWorkspace.Name == w.Name);

                        if (ws != null)
                        {
                            // the workspace already exists - update it
                            Status newStatus = (Status)Enum.Parse(typeof(Status), OverlayConverter.Get(pWorkspace.SyncStatus).ToString());
                            if (ws.WorkspaceStatus != newStatus)
                            {
                                // update only if needed
                                ws.WorkspaceStatus = newStatus;

                                // Remove fresh import as soon as the bundle is in sync.
                                if (ws.IsFreshImport && (newStatus == Status.InSync))
                                {
                                    ws.IsFreshImport = false;
                                }
                            }
                            }
                        else
                        {
                            // the workspace does not exist - create it
                            ws = objShellContext.Workspaces.Create();
                            ws.Name = pWorkspace.Name;
                            ws.WorkspaceStatus = Status.InSync;
                            // The mount point is taken from the local replica's CurrentPath, and
                            // new rows start as InSync.
                            ws.MountPoint = LocalReplicaFactory.getInstance().getByWorkspace(pWorkspace).CurrentPath;

                            objShellContext.Workspaces.Add(ws);
                        }
                    }
                    catch
                    {
                    }

                    // Commits the update or the new row, including after an inner exception.
                    objShellContext.SaveChanges();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes every stored row with this workspace's name; when none match, the save writes
        /// nothing.
        /// </summary>
        internal void RemoveWorkspace(Workspace pWorkspace)
        {
            try
            {
                if (CurrentEnvironment.Platform == OSPlatform.Windows)
                {
                    using (var objShellContext = new ShellDataContext())
                    {
                        // Query and removal run on the same per-call context, so the matched rows
                        // are tracked before RemoveRange.
                        objShellContext.Workspace.RemoveRange(objShellContext.Workspace.Where(ws => ws.Name == pWorkspace.Name));
                        objShellContext.SaveChanges();
                    }
                }
                else
                {
                    var objShellContext = ShellDataContextOSX.Instance;

                    objShellContext.Workspaces.RemoveRange(objShellContext.Workspaces.Where(ws => ws.Name == pWorkspace.Name));
                    objShellContext.SaveChanges();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hands cleanup to the platform store; exceptions from it are discarded.
        /// </summary>
        internal void Cleanup()
        {
            try
            {
                if (CurrentEnvironment.Platform == OSPlatform.Windows)
                {
                    ShellDataContext.CleanUp();
                }
                else
                {
                    ShellDataContextOSX.CleanUp();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the passed value into the AllowFolderSync row, whatever setting is passed, and
        /// saves only when the row exists and its value differs.
        /// </summary>
        internal void UpdateSetting(Setting pSetting)
        {
            try
            {
                if (CurrentEnvironment.Platform == OSPlatform.Windows)
                {
                    using (var objShellContext = new ShellDataContext())
                    {
                        // The row name is fixed here and is not read from pSetting.
                        var objSetting = objShellContext.ShellSetting.FirstOrDefault(s => s.Name == "AllowFolderSync");
                        if (objSetting != null && pSetting.Value != objSetting.Value)
                        {
                            objSetting.Value = pSetting.Value;
                            objShellContext.SaveChanges();
                        }
                    }
                }
                else
                {
                    var objShellContext = ShellDataContextOSX.Instance;

                    var objSetting = objShellContext.ShellSettings.FirstOrDefault(s => s.Name == "AllowFolderSync");
                    if (objSetting != null && pSetting.Value != objSetting.Value)
                    {
                        objSetting.Value = pSetting.Value;
                        objShellContext.SaveChanges();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Flags an existing workspace row as a fresh import; UpdateWorkspace clears the flag when
        /// the status later changes to InSync. A missing row is ignored.
        /// </summary>
        internal void MarkAsFreshImport(Workspace pWorkspace)
        {
            try
            {
                if (CurrentEnvironment.Platform == OSPlatform.Windows)
                {
                    using (var objShellContext = new ShellDataContext())
                    {
                        try
                        {
                            // see if we already have a workspace
                            var ws = objShellContext.Workspace.SingleOrDefault(w => pWorkspace.Name == w.Name);
                            // When no row matches, nothing is saved.
                            if (ws != null)
                            {
                                ws.IsFreshImport = true;
                                objShellContext.SaveChanges();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    var objShellContext = ShellDataContextOSX.Instance;

                    try
                    {
                        // see if we already have a workspace
                        var ws = objShellContext.Workspaces.SingleOrDefault(w => pWorkspace.Name == w.Name);
                        if (ws != null)
                        {
                            ws.IsFreshImport = true;
                            objShellContext.SaveChanges();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores a new mount point for an existing workspace row; unknown workspaces are ignored.
        /// </summary>
        internal void UpdateMountPoint(Workspace pWorkspace, string pMountPoint)
        {
            try
            {
                if (CurrentEnvironment.Platform == OSPlatform.Windows)
                {
                    using (var objShellContext = new ShellDataContext())
                    {
                        try
                        {
                            // see if we already have a workspace
                            var ws = objShellContext.Workspace.SingleOrDefault(w => pWorkspace.Name == w.Name);
                            // Saving only on a real change avoids a write when the mount point is
                            // the same.
                            if (ws != null && ws.MountPoint != pMountPoint)
                            {
                                ws.MountPoint = pMountPoint;
                                objShellContext.SaveChanges();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    var objShellContext = ShellDataContextOSX.Instance;

                    try
                    {
                        // see if we already have a workspace
                        var ws = objShellContext.Workspaces.SingleOrDefault(w => pWorkspace.Name == w.Name);
                        if (ws != null && ws.MountPoint != pMountPoint)
                        {
                            ws.MountPoint = pMountPoint;
                            objShellContext.SaveChanges();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

    }
}
