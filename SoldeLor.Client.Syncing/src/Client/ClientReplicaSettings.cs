/*
 * Reads and writes named replica settings in the workspace's database, opening a new unit of work
 * for each call and disposing it when the call ends.
 */
using SoldeLor.Client.DB;
using SoldeLor.Replica;

namespace SoldeLor.Client
{
    /// <summary>
    /// Named settings of a workspace's replica in its database (found by workspace name through
    /// DBInfoFactory).
    /// </summary>
    public class ClientReplicaSettings : IReplicaSettings
    {
        /// <summary>
        /// A detached copy handed to callers; changing it does not touch the database.
        /// </summary>
        private class ReplicaSetting : IReplicaSetting
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        private readonly string workspaceName;

        public ClientReplicaSettings(string pWorkspaceName)
        {
            workspaceName = pWorkspaceName;
        }

        /// <summary>
        /// Returns null when no setting has that name.
        /// </summary>
        public IReplicaSetting GetByName(string pName)
        {
            using (var uow = new ClientUnitOfWork(DBInfoFactory.Create(workspaceName)))
            {
                var setting = uow.Settings.GetByName(pName);
                return setting == null ? null : new ReplicaSetting { Name = setting.Name, Value = setting.Value };
            }
        }

        /// <summary>
        /// Adds the setting when the name is new and otherwise updates its value; the change is
        /// saved by Complete.
        /// </summary>
        public void SetByName(string pName, string pValue)
        {
            using (var uow = new ClientUnitOfWork(DBInfoFactory.Create(workspaceName)))
            {
                var setting = uow.Settings.GetByName(pName);
                if (setting == null)
                    uow.Settings.Add(new SoldeLor.DB.Models.Setting { Name = pName, Value = pValue });
                else
                {
                    setting.Value = pValue;
                    uow.Settings.Update(setting);
                }
                uow.Complete();
            }
        }
    }
}
