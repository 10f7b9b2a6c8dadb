namespace DB.Data.Connection
{
    /// <summary>
    /// Connection descriptor for one SQLite database file.
    /// </summary>
    public class SqliteInfo : ISqlLiteInfo
    {
        public string FilePath { get; private set; }

        public string ConnectionString => $"Data Source={FilePath}";

        public SqliteInfo(string filePath)
        {
            FilePath = filePath;
        }

        public override string ToString()
        {
            return FilePath;
        }
    }
}
