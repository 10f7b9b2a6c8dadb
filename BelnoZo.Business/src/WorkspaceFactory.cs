using System;
using System.Collections.Generic;
using System.Linq;
using DB.Client.UoW;
using Logging;

namespace BelnoZo.Business
{
    /// <summary>
    /// Gives the workspaces stored in the roaming database, the one the service keeps.
    /// </summary>
    public class WorkspaceFactory
    {
        static readonly WorkspaceFactory instance = new WorkspaceFactory();
        static readonly ILog log = LogManager.GetClassLogger(typeof(WorkspaceFactory));

        public static WorkspaceFactory getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Every stored workspace; none when the database can't be read.
        /// </summary>
        public List<Workspace> GetAll()
        {
            try
            {
                using (var uow = new ClientRoamingUnitOfWork())
                {
                    return uow.Workspaces.GetAll().Select(w => new Workspace { ID = w.ID, Name = w.Name, LocalReplicaID = w.LocalReplicaID }).ToList();
                }
            }
            catch (Exception exception)
            {
                log.Error("Reading the workspaces failed", exception);
                return new List<Workspace>();
            }
        }

        /// <summary>
        /// The workspace with this id or, as the ignores name their workspace, this name; null when
        /// there is none.
        /// </summary>
        public Workspace GetObject(string pWorkspaceID)
        {
            var all = GetAll();
            return all.FirstOrDefault(w => string.Equals(w.ID, pWorkspaceID, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(w => w.Name == pWorkspaceID);
        }
    }
}
