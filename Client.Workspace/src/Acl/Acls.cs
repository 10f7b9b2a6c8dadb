/*
 * Keeps an in-memory list of account memberships of workspaces, mirrored from the roaming DB. Load
 * replaces the whole list with what the DB holds. AddOrUpdate writes one row and then patches the
 * list to match. GetByWorkspaceAndStatus reads only the list, never the DB. All three go through
 * syncRoot. Until Load runs, queries see only what AddOrUpdate added in this process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB.Client;
using DB.Client.UoW;
using Logging;

namespace Client.Workspace.Acl
{
    /// <summary>
    /// An account's membership of a workspace.
    /// </summary>
    public interface IAcl
    {
        Guid ID { get; }
        Guid WorkspaceID { get; }
        Guid AccountID { get; }
        AclState State { get; }
    }

    public interface IAcls
    {
        /// <summary>
        /// Reads the stored memberships (roaming DB) into memory.
        /// </summary>
        void Load();

        IEnumerable<IAcl> GetByWorkspaceAndStatus(Guid workspaceID, AclState state);

        /// <summary>
        /// Stores the membership of the account in the workspace with the state, adding it when
        /// there is none.
        /// </summary>
        void AddOrUpdate(Guid workspaceID, Guid accountID, AclState state);
    }

    public class Acl : IAcl
    {
        public Guid ID { get; set; }
        public Guid WorkspaceID { get; set; }
        public Guid AccountID { get; set; }
        public AclState State { get; set; }
    }

    public class Acls : IAcls
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(Acls));
        private readonly object syncRoot = new object();
        /// <summary>
        /// Load replaces this list as a whole, and AddOrUpdate changes it in place; both do so only
        /// inside syncRoot.
        /// </summary>
        private List<IAcl> acls = new List<IAcl>();

        public void Load()
        {
            using (var uow = new ClientRoamingUnitOfWork())
            {
                // The DB keeps the IDs as strings. new Guid throws on a malformed one, and Load
                // then throws before the swap, so the previous list stays.
                var loaded = uow.Acls.GetAll().Select(a => (IAcl)new Acl
                {
                    ID = new Guid(a.ID),
                    WorkspaceID = new Guid(a.WorkspaceID),
                    AccountID = new Guid(a.AccountID),
                    State = a.State
                }).ToList();
                // The DB read runs outside the lock and only the swap is locked, so readers never
                // wait on the DB.
                lock (syncRoot)
                    acls = loaded;
            }
        }

        public IEnumerable<IAcl> GetByWorkspaceAndStatus(Guid workspaceID, AclState state)
        {
            lock (syncRoot)
                return acls.Where(a => a.WorkspaceID == workspaceID && a.State == state).ToList();
        }

        public void AddOrUpdate(Guid workspaceID, Guid accountID, AclState state)
        {
            lock (syncRoot)
            {
                using (var uow = new ClientRoamingUnitOfWork())
                {
                    // Only the first row matching the workspace and account pair is used, so each
                    // pair maps to one membership.
                    var entity = uow.Acls.Find(a => a.WorkspaceID == workspaceID.ToString() && a.AccountID == accountID.ToString()).FirstOrDefault();
                    if (entity == null)
                    {
                        entity = new DB.Client.Entity.Acl { ID = Guid.NewGuid().ToString(), WorkspaceID = workspaceID.ToString(), AccountID = accountID.ToString() };
                        uow.Acls.Add(entity);
                    }
                    // The state is set on both a new and a found row, and Complete commits it.
                    entity.State = state;
                    uow.Complete();

                    // The list changes only after Complete succeeds, so a failed commit leaves
                    // memory as it was. Removing and then adding leaves exactly one entry per
                    // pair.
                    acls.RemoveAll(a => a.WorkspaceID == workspaceID && a.AccountID == accountID);
                    acls.Add(new Acl { ID = new Guid(entity.ID), WorkspaceID = workspaceID, AccountID = accountID, State = state });
                }
                log.Info($"Membership of account {accountID} in workspace {workspaceID}: {state}");
            }
        }
    }
}
