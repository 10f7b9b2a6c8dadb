namespace IO.Helpers
{
    /// <summary>
    /// Options for ordering paths.
    /// </summary>
    public enum PathPrioritizerOptions
    {
        /// <summary>
        /// Options set to none would just do consistent sorting of the paths (considering if files are directories / folders or not).
        /// </summary>
        None = 0,
        /// <summary>
        /// Folders are prioritized over files events are changes.
        /// </summary>
        Folder = 1,
        /// <summary>
        /// Root folders events are prioritized over files and subfolders.
        /// </summary>
        RootFolder = 2
    }
}
