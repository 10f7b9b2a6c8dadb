namespace IO.Path
{
    public interface IPath
    {
        // root directory of path
        string Root { get; }
        // Unique Identifier for path
        string Key { get; }
        // name of file or folder, also "" root, or an empty directory
        string Name { get; }
        // parent directory
        IPath Parent { get; }
        // path of file or directory relative to Db.Root, empty directory (including root) has path ""
        string Relative { get; }
        // absolute path of file or directory, its root always ends with a directory separator!
        string Absolute { get; }
        /// <summary>
        /// Set by implementations; this library does not read it.
        /// </summary>
        bool IsSafePath { get; }
        #region Methods
        // create a relative path including file path name
        IRelativePath ToRelativePath();
        #endregion
    }
}
