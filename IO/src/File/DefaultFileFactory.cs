/*
 * Lazily builds one DefaultFile in a static field shared by all factory instances. The second null
 * check inside the lock stops racing threads from creating two.
 */
namespace IO.File
{
    internal class DefaultFileFactory : IFileFactory
    {
        private static IFile file = null;
        private static object syncRoot = new object();

        public IFile File
        {
            get
            {
                if (file == null)
                {
                    lock (syncRoot)
                    {
                        if (file == null)
                        {
                            file = new DefaultFile();
                        }
                    }
                }
                return file;
            }
        }
    }
}
