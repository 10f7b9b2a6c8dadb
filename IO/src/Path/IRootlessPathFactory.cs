/*
 * Plays the same role as IPathFactory but stores no root: each IPath creation takes the root as
 * its first argument.
 */
namespace IO.Path
{
    public interface IRootlessPathFactory
    {
        #region Methods
        IPath CreateFromAbsolutePath(string root, string absolutePath);
        IPath CreateFromRelativePath(string root, string relativePath);
        IPath CreateFromRelativePath(string root, IRelativePath relativePath);
        IRelativePath CreateRelativePath(string relativePath);
        IRelativePathFactory GetRelativePathFactory();
        #endregion
    }
}
