namespace IO.Path
{
    /// <summary>
    /// Creates relative paths and gives a path factory for a given root.
    /// </summary>
    public interface IRelativePathFactory
    {
        // Create a relative path (if no Root is given, for creation of DirectoryAndFilePath or Scanning)
        #region Methods
        IRelativePath Create(string relativePath);

        IPathFactory GetFactory(string pRoot);
        #endregion
    }
}
