using System;
using System.Linq;
using DB.Data;
using DB.Client.Entity;

namespace DB.Client.Repository
{
    /// <summary>
    /// Replica settings of the roaming store.
    /// </summary>
    public class RoamingLocalReplicaRepository : global::DB.Repository.Repository<LocalReplica>
    {
        public RoamingLocalReplicaRepository(IBraberiaContext context) : base(context)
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

        /// <summary>
        /// Adds a replica with a new ID; it is written on Complete.
        /// </summary>
        public LocalReplica CreateReplica(int autoSyncInterval, int virtualDriveType)
        {
            var replica = new LocalReplica { ID = Guid.NewGuid().ToString(), AutoSyncInterval = autoSyncInterval, VirtualDriveType = virtualDriveType, CreationDstamp = DateTime.Now };
            Add(replica);
            return replica;
        }
    }
}
