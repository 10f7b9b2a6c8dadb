/*
 * Holds one permission updater per workspace name in a process-wide singleton. Initialize stores
 * the path factory that each updater later created by CreatePermissionUpdaterIfNotExists receives,
 * so it needs to be called first. Creation tolerates races: when two threads build an updater for
 * the same name, TryAdd lets one win, and both callers get the stored instance.
 */
using System;
using System.Collections.Concurrent;
using IO.Path;
using AccessControl.Client.Path;

namespace AccessControl.Client
{
    public partial class PermissionManager
    {
        /// <summary>
        /// Keys use the default string comparer, so workspace names match ordinally and
        /// case-sensitively.
        /// </summary>
        private readonly ConcurrentDictionary<string, IPathPermissionUpdater> workspacePermissions = new ConcurrentDictionary<string, IPathPermissionUpdater>();
        private IRelativePathFactory pathFactory;

        private static readonly object syncRoot = new Object();
        private static PermissionManager instance = null;

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// check stops two threads from both constructing one.
        /// </summary>
        public static PermissionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new PermissionManager();
                    }
                }

                return instance;
            }
        }

        public void Initialize(IRelativePathFactory pathFactory)
        {
            this.pathFactory = pathFactory;
        }

        public IPathPermissionUpdater CreatePermissionUpdaterIfNotExists(string pWorkspaceName, IAccountIDProvider pAccountIDProvider,
                                                                         double delaySeconds)
        {
            IPathPermissionUpdater permissions = null;
            // The ContainsKey check is not atomic with TryGetValue; if the entry is gone in
            // between, the method falls through and creates a new updater.
            if (workspacePermissions.ContainsKey(pWorkspaceName))
                if (workspacePermissions.TryGetValue(pWorkspaceName, out permissions))
                    return permissions;

            var pathPermissionUpdater = new PathPermissionUpdater(pWorkspaceName, pathFactory, pAccountIDProvider, delaySeconds);
            // TryAdd fails only when another thread stored an updater for this name after the
            // check above; the updater built here is then not stored.
            if (workspacePermissions.TryAdd(pWorkspaceName, pathPermissionUpdater))
                return pathPermissionUpdater;

            // An update thread has created the permissions in between the two operations.
            // Get permissions from dictionary and return.
            workspacePermissions.TryGetValue(pWorkspaceName, out permissions);
            return permissions;
        }

        public void AddUpdaterIfNotExists(string workspaceName, IPathPermissionUpdater updater)
        {
            // An existing updater is kept and the passed one ignored; TryAdd keeps that rule even
            // if another thread adds between the two calls.
            if (!workspacePermissions.ContainsKey(workspaceName))
            {
                workspacePermissions.TryAdd(workspaceName, updater);
            }
        }

        public bool TryGetPermissionUpdater(string workspaceName, out IPathPermissionUpdater updater)
        {
            return workspacePermissions.TryGetValue(workspaceName, out updater);
        }
    }
}
