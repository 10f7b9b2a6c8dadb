namespace SoldeLor.Replica
{
    /// <summary>
    /// Named settings of one replica, kept in the workspace database.
    /// </summary>
    public interface IReplicaSettings
    {
        IReplicaSetting GetByName(string pName);

        void SetByName(string pName, string pValue);
    }

    public interface IReplicaSetting
    {
        string Name { get; }

        string Value { get; }
    }
}
