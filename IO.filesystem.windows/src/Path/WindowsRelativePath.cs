/*
 * Relative path type whose derived paths, made through GetNewPathInstance, stay
 * WindowsRelativePath instances rather than the base type.
 */
using IO.Path;

namespace IO.filesystem.windows.Path
{
    public class WindowsRelativePath : IO.Path.RelativePath
    {
        protected override IRelativePath GetNewPathInstance(string path)
        {
            return new WindowsRelativePath(path);
        }

        public WindowsRelativePath(string relativePath)
        {
            Initialize(relativePath);
        }
    }
}
