namespace IO
{
    /// <summary>
    /// Folder node; two folder nodes are equal when they name the same folder.
    /// </summary>
    public interface IDirectoryNode : INodeInfo
    {
        #region Methods
        bool Equals(IDirectoryNode p);
        #endregion
    }
}
