/*
 * Implements IFile by passing each call straight to System.IO.File on the real file system.
 */
using System.IO;

namespace IO.File
{
    public class DefaultFile : IFile
    {
        public bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public System.IO.FileAttributes GetAttributes(string path)
        {
            return System.IO.File.GetAttributes(path);
        }
    }
}
