using System;

namespace DB.Client.Entity
{
    /// <summary>
    /// A workspace the user is a member of (roaming store); flags are kept as text.
    /// </summary>
    public class Workspace : DB.Models.Entity
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Email { get; set; }
        public string AutoConnect { get; set; }
        public string AllowManualRevisions { get; set; }
        public string StorageApiUrl { get; set; }
        public string WebdavUrl { get; set; }
        public string Email2FolderOnlyAllowTeamMembers { get; set; }
        public string LocalReplicaID { get; set; }
        public DateTime CreationDstamp { get; set; } = DateTime.Now;
    }
}
