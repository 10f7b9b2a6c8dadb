namespace DB.Data.Connection
{
    /// <summary>
    /// Where a SQLite database file lives.
    /// </summary>
    public interface ISqlLiteInfo
    {
        string FilePath { get; }
        string ConnectionString { get; }
    }
}
