namespace DB.Client.Entity.Local
{
    /// <summary>
    /// Sync state of a workspace on this machine.
    /// </summary>
    public class Workspace : DB.Models.Entity
    {
        public string FullSyncStatus { get; set; } = global::DB.Client.FullSyncStatus.Required.ToString();
        /// <summary>
        /// Unix time, as text, of the last update from the server.
        /// </summary>
        public string LastUpdateDstamp { get; set; }

        /// <summary>
        /// An empty or unknown value reads as Required.
        /// </summary>
        public global::DB.Client.FullSyncStatus GetFullSyncStatus()
        {
            return System.Enum.TryParse(FullSyncStatus, out global::DB.Client.FullSyncStatus status) ? status : global::DB.Client.FullSyncStatus.Required;
        }

        public void SetFullSyncStatus(global::DB.Client.FullSyncStatus status)
        {
            FullSyncStatus = status.ToString();
        }
    }
}
