namespace SoldeLor.DB.Models.Info
{
    /// <summary>
    /// Description of an event before it is stored.
    /// </summary>
    public interface IEventInfo
    {
        string Path { get; set; }
        string PathKey { get; set; }
        EventType EventType { get; set; }
    }
}
