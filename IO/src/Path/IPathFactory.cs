/*
 * Builds IPath and IRelativePath values against one fixed Root, from absolute or relative strings,
 * and exposes the IRelativePathFactory it works with.
 */
namespace IO.Path
{
    public interface IPathFactory
    {
        #region Model
        string Root { get; }
        #endregion

        #region Methods
        IPath CreateFromAbsolutePath(string absolutePath);
        IPath CreateFromRelativePath(string relativePath);
        IPath CreateFromRelativePath(IRelativePath relativePath);
        IRelativePath CreateRelativePath(string relativePath);
        #endregion

        #region Methods
        IRelativePathFactory GetRelativePathFactory();
        #endregion
    }
}
