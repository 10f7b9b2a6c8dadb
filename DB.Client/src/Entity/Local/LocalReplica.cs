namespace DB.Client.Entity.Local
{
    /// <summary>
    /// Where this machine keeps a workspace.
    /// </summary>
    public class LocalReplica : DB.Models.Entity
    {
        public string PreferredPath { get; set; }
        /// <summary>
        /// Number of a VirtualDriveType member.
        /// </summary>
        public int VirtualDriveType { get; set; }

        public global::DB.Client.VirtualDriveType GetVirtualDriveType()
        {
            return (global::DB.Client.VirtualDriveType)VirtualDriveType;
        }
    }
}
