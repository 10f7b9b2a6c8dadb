using SoldeLor.Syncing;

namespace BelnoZo.Business
{
    /// <summary>
    /// A workspace of the client's accounts, as stored in the roaming database.
    /// </summary>
    public class Workspace
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string LocalReplicaID { get; set; }

        /// <summary>
        /// Not known until a sync reports it.
        /// </summary>
        public SyncState SyncStatus { get; set; } = SyncState.NotInSync;
    }
}
