/*
 * Path factory with no stored root: each call takes the root as an argument and passes it straight
 * to WindowsPath, so one instance serves many roots.
 */
using IO.Path;

namespace IO.filesystem.windows.Path
{
    public class WindowsRootlessPathFactory : IRootlessPathFactory
    {
        private IRelativePathFactory relativePathFactory = new WindowsRelativePathFactory();

        public IPath CreateFromAbsolutePath(string root, string absolutePath)
        {
            return WindowsPath.CreateFromAbsolutePath(root, absolutePath);
        }

        public IPath CreateFromRelativePath(string root, string relativePath)
        {
            return WindowsPath.CreateFromRelativePath(root, relativePath);
        }

        public IPath CreateFromRelativePath(string root, IRelativePath relativePath)
        {
            // Only relativePath.Path is passed on, and the root comes from the caller.
            return WindowsPath.CreateFromRelativePath(root, relativePath.Path);
        }

        public IRelativePath CreateRelativePath(string relativePath)
        {
            return new WindowsRelativePath(relativePath);
        }

        public IRelativePathFactory GetRelativePathFactory()
        {
            return relativePathFactory;
        }
    }
}
