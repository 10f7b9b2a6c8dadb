namespace SoldeLor.DB.Indexing
{
    /// <summary>
    /// How a replica prefers to be indexed.
    /// </summary>
    public enum IndexType
    {
        WholeDrive,
        OnlyPaths
    }

    /// <summary>
    /// Progress of a replica's indexer.
    /// </summary>
    public enum IndexStatus
    {
        NotStarted,
        Busy,
        Done
    }
}
