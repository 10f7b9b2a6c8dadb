using System;

namespace DB.Client.Entity
{
    /// <summary>
    /// Where and how a workspace is kept on disk (roaming store).
    /// </summary>
    public class LocalReplica : DB.Models.Entity
    {
        public string PreferredPath { get; set; }
        /// <summary>
        /// Minutes between automatic syncs.
        /// </summary>
        public int AutoSyncInterval { get; set; }
        /// <summary>
        /// Number of a VirtualDriveType member.
        /// </summary>
        public int VirtualDriveType { get; set; }
        public DateTime CreationDstamp { get; set; } = DateTime.Now;

        public global::DB.Client.VirtualDriveType GetVirtualDriveType()
        {
            return (global::DB.Client.VirtualDriveType)VirtualDriveType;
        }
    }
}
