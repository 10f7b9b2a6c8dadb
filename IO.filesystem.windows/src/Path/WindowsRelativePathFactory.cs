/*
 * Makes WindowsRelativePath values and, on each GetFactory call, a fresh WindowsPathFactory bound
 * to the given root.
 */
using IO.Path;

namespace IO.filesystem.windows.Path
{
    public class WindowsRelativePathFactory : IO.Path.IRelativePathFactory
    {
        public IRelativePath Create(string relativePath)
        {
            return new WindowsRelativePath(relativePath);
        }

        public IPathFactory GetFactory(string pRoot)
        {
            return new WindowsPathFactory(pRoot);
        }
    }
}
