/*
 * Implements IDirectory by handing existence checks to System.IO.Directory.
 */
namespace IO.Directory
{
    public class DefaultDirectory : IDirectory
    {
        public bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }
    }
}
