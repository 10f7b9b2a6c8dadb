using System;
using System.Linq;
using DB.Data;

namespace DB.Client.Repository
{
    using Workspace = Entity.Workspace;

    /// <summary>
    /// Workspaces of the roaming store.
    /// </summary>
    public class RoamingWorkspaceRepository : global::DB.Repository.Repository<Workspace>
    {
        public RoamingWorkspaceRepository(IBraberiaContext context) : base(context)
        {
        }

        public Workspace GetByName(string name)
        {
            return Find(w => w.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Adds the workspace under the given ID; it is written on Complete.
        /// </summary>
        public Workspace CreateWorkspace(Guid id, string name, string label)
        {
            var workspace = new Workspace { ID = id.ToString(), Name = name, Label = label, CreationDstamp = DateTime.Now };
            Add(workspace);
            return workspace;
        }
    }
}
