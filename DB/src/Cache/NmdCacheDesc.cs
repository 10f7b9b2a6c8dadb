namespace DB
{
    /// <summary>
    /// Options of an NmdCache.
    /// </summary>
    public class NmdCacheDesc
    {
        /// <summary>
        /// Reads hand out copies, so changing a returned object does not change the cache.
        /// </summary>
        public bool ReturnCopies { get; set; }

        /// <summary>
        /// Writes are held back until SaveChanges; otherwise they apply at once.
        /// </summary>
        public bool SaveChangedExplicit { get; set; }
    }
}
