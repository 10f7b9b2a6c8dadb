using System;

namespace DB.Client.Entity
{
    /// <summary>
    /// Membership of an account in a workspace (roaming store).
    /// </summary>
    public class Acl : DB.Models.Entity
    {
        public string AccountID { get; set; }
        public string WorkspaceID { get; set; }
        public AclState State { get; set; }
        public DateTime CreationDstamp { get; set; } = DateTime.Now;
    }
}
