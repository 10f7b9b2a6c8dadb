/*
 * Declares the local Acl repository: create an Acl from an ID and encrypted workspace key, and
 * list active Acls.
 */
using System;
using System.Collections.Generic;
using DB.Client.Entity.Local;
using DB.Repository;

namespace DB.Client.Repository.Local
{
    public interface IAclRepository : IRepository<Acl>
    {
        Acl Create(Guid ID, string encryptedWorkspaceKey);
        List<Acl> GetActiveAcls();
    }
}
