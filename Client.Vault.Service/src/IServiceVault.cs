using System;
using SoldeLor.Client.Replica;
using SoldeLor.Replica;
using Client.Ignores;

namespace Client.Vault.Service {
    /// <summary>
    /// interface for client vault used by service
    /// </summary>
    public interface IServiceVault : IClientVault {

        /// <summary>
        /// Initialize the local replica associates with the given Location
        /// </summary>
        void InitializeLocalReplica(String pLocationID);
    }
}
