namespace IO.Path
{
    /// <summary>
    /// Path relative to a root, without the root itself.
    /// </summary>
    public interface IRelativePath
    {
        // Identifier for path usually lower cased, normalized path
        string Key { get; }
        // path of file or directory relative to Db.Root, empty directory (including root) has path ""
        string Path { get; }
        // name of file or folder, also "" root, or an empty directory
        string Name { get; }
        // parent directory
        IRelativePath Parent { get; }
        /// <summary>
        /// Set by implementations; this library does not read it.
        /// </summary>
        bool IsSafePath { get; }
    }
}
