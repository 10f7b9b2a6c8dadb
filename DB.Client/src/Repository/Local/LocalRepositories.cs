/*
 * Repositories of this machine's store, each working on the context its unit of work shares.
 * Create methods build an entity, add it to the context and return it; nothing is written until
 * the unit of work completes. Queries go through Find, which reads from the database, so rows only
 * added in this unit of work are not returned until they are saved. The setting lookups also
 * search the context's tracked entities to cover that gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB.Data;
using DB.Client.Entity.Local;

namespace DB.Client.Repository.Local
{
    using Account = Entity.Local.Account;
    using Workspace = Entity.Local.Workspace;

    public class LocalAccountRepository : global::DB.Repository.Repository<Account>, IAccountRepository
    {
        public LocalAccountRepository(IBraberiaContext context) : base(context)
        {
        }

        public Account CreateAccount(Guid id)
        {
            // Guid.ToString gives the 36-character lower-case form with dashes, and that string
            // becomes the ID.
            var account = new Account { ID = id.ToString(), LocalCreationDstamp = DateTime.Now };
            Add(account);
            return account;
        }

        public List<Account> GetAccountsWithRememberMe()
        {
            // Accounts with RememberMe set; an empty list, not null, when there are none.
            return Find(a => a.RememberMe).ToList();
        }

        public List<Account> GetAllAccounts()
        {
            return GetAll().ToList();
        }
    }

    public class LocalAclRepository : global::DB.Repository.Repository<Acl>, IAclRepository
    {
        public LocalAclRepository(IBraberiaContext context) : base(context)
        {
        }

        /// <summary>
        /// A new membership starts Active.
        /// </summary>
        public Acl Create(Guid ID, string encryptedWorkspaceKey)
        {
            var acl = new Acl { ID = ID.ToString(), EncryptedWorkspaceKey = encryptedWorkspaceKey, State = AclState.Active, CreationDstamp = DateTime.Now };
            Add(acl);
            return acl;
        }

        public List<Acl> GetActiveAcls()
        {
            // Only Active memberships; rows with any other State are left out.
            return Find(a => a.State == AclState.Active).ToList();
        }
    }

    public class LocalReplicaRepository : global::DB.Repository.Repository<LocalReplica>, ILocalReplicaRepository
    {
        public LocalReplicaRepository(IBraberiaContext context) : base(context)
        {
        }

        /// <summary>
        /// The ID is compared without regard to case.
        /// </summary>
        public LocalReplica GetByID(Guid id)
        {
            string key = id.ToString().ToLower();
            return Find(r => r.ID.ToLower() == key).FirstOrDefault();
        }

        public List<LocalReplica> GetLocalReplicasByType(VirtualDriveType pType)
        {
            // The enum is cast to int outside the lambda because the column holds an int, so the
            // query compares against that plain number.
            int type = (int)pType;
            return Find(r => r.VirtualDriveType == type).ToList();
        }
    }

    /// <summary>
    /// Offers only the generic table methods for local workspaces.
    /// </summary>
    public class LocalWorkspaceRepository : global::DB.Repository.Repository<Workspace>
    {
        public LocalWorkspaceRepository(IBraberiaContext context) : base(context)
        {
        }
    }

    public class LocalSettingRepository : global::DB.Repository.Repository<LocalSetting>, ILocalSettingRepository
    {
        public LocalSettingRepository(IBraberiaContext context) : base(context)
        {
        }

        /// <summary>
        /// A missing setting is added with the default value (written on Complete), which is
        /// returned.
        /// </summary>
        public string GetOrUpdateSettingByName(string settingName, string defaultValue)
        {
            LocalSetting setting = GetByName(settingName);
            if (setting == null)
            {
                // The default is returned while the row is still only pending; a second call
                // before the save finds it among the tracked entities and adds no second row.
                Add(new LocalSetting { Name = settingName, Value = defaultValue });
                return defaultValue;
            }
            return setting.Value;
        }

        public void UpdateSettingByName(string settingName, string newValue)
        {
            LocalSetting setting = GetByName(settingName);
            if (setting == null)
            {
                Add(new LocalSetting { Name = settingName, Value = newValue });
            }
            else
            {
                // The row came from the context, so it is tracked and the new value is written
                // when the unit of work completes.
                setting.Value = newValue;
            }
        }

        /// <summary>
        /// Looks at settings added in this unit of work first, then at the stored ones.
        /// </summary>
        private LocalSetting GetByName(string settingName)
        {
            return Entities.Local.FirstOrDefault(s => s.Name == settingName)
                ?? Find(s => s.Name == settingName).FirstOrDefault();
        }
    }
}
