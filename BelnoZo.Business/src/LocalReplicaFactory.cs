using System;
using DB.Client;
using DB.Client.UoW.Local;
using IO.filesystem;
using Logging;

namespace BelnoZo.Business
{
    /// <summary>
    /// Gives the local replica of a workspace from the local database, the one the service keeps.
    /// </summary>
    public class LocalReplicaFactory
    {
        static readonly LocalReplicaFactory instance = new LocalReplicaFactory();
        static readonly ILog log = LogManager.GetClassLogger(typeof(LocalReplicaFactory));

        /// <summary>
        /// The filesystem the replicas work on.
        /// </summary>
        public static IFilesystem FileSystem { get; set; }

        public static LocalReplicaFactory getInstance()
        {
            return instance;
        }

        /// <summary>
        /// The workspace's replica on this machine; one without a path when this machine has none.
        /// </summary>
        public LocalReplica getByWorkspace(Workspace pWorkspace)
        {
            var replica = new LocalReplica { Workspace = pWorkspace, CurrentPath = "" };
            try
            {
                using (var uow = new ClientLocalUnitOfWork())
                {
                    var entity = string.IsNullOrEmpty(pWorkspace.LocalReplicaID) ? null : uow.LocalReplicas.Get(pWorkspace.LocalReplicaID);
                    if (entity != null)
                    {
                        replica.CurrentPath = entity.PreferredPath ?? "";
                        replica.DirectServerLink = entity.GetVirtualDriveType() == VirtualDriveType.WebDAV;
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error("Reading the local replica of " + pWorkspace.Name + " failed", exception);
            }
            return replica;
        }
    }
}
