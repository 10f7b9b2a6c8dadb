/*
 * Path factory bound to one root: each create call hands that root, with the given absolute or
 * relative path, to WindowsPath, which also applies the long path prefix.
 */
using IO.Path;

namespace IO.filesystem.windows.Path
{
    public class WindowsPathFactory : IO.Path.PathFactory
    {
        /// <summary>
        /// One relative path factory is made per factory, and every GetRelativePathFactory call
        /// returns that same instance.
        /// </summary>
        private IRelativePathFactory relativePathFactory = new WindowsRelativePathFactory();
        public WindowsPathFactory(string root) : base(root)
        {
        }

        public override IPath CreateFromAbsolutePath(string absolutePath)
        {
            return WindowsPath.CreateFromAbsolutePath(Root, absolutePath);
        }

        public override IPath CreateFromRelativePath(string relativePath)
        {
            return WindowsPath.CreateFromRelativePath(Root, relativePath);
        }

        public override IPath CreateFromRelativePath(IRelativePath relativePath)
        {
            // Only the string form of the relative path is used.
            return WindowsPath.CreateFromRelativePath(Root, relativePath.Path);
        }

        public override IRelativePath CreateRelativePath(string relativePath)
        {
            return new WindowsRelativePath(relativePath);
        }

        public override IRelativePathFactory GetRelativePathFactory()
        {
            return relativePathFactory;
        }
    }
}
