using System;

namespace DB.Client.Entity.Local
{
    /// <summary>
    /// Workspace key of a membership, encrypted before it is stored.
    /// </summary>
    public class Acl : DB.Models.Entity
    {
        public string EncryptedWorkspaceKey { get; set; }
        public AclState State { get; set; }
        public DateTime CreationDstamp { get; set; } = DateTime.Now;
    }
}
