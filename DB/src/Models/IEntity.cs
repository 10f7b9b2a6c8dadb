namespace DB.Models
{
    /// <summary>
    /// A stored row, identified by its string key.
    /// </summary>
    public interface IEntity
    {
        string ID { get; set; }
    }
}
