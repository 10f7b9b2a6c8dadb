namespace SoldeLor.DB.Models.Info
{
    /// <summary>
    /// Event description of the client, with its sync state.
    /// </summary>
    public interface IClientEventInfo : IEventInfo
    {
        string Parent { get; set; }
        IO.NodeType NodeType { get; set; }
        SyncStatus SyncStatus { get; set; }
        SyncDirection SyncDirection { get; set; }
        SyncPathType SyncType { get; set; }
        RecursiveMode RecursiveMode { get; set; }
        bool HighPriority { get; set; }
        bool Revert { get; set; }
    }
}
