/*
 * Hands out one lazily created DefaultDirectory, kept in a static field that every factory
 * instance shares. The null check is repeated inside the lock so a thread that waited on the lock
 * cannot build a second instance.
 */
namespace IO.Directory
{
    internal class DefaultDirectoryFactory : IDirectoryFactory
    {
        private static IDirectory directory = null;
        private static object syncRoot = new object();

        public IDirectory Directory
        {
            get
            {
                if (directory == null)
                {
                    lock (syncRoot)
                    {
                        if (directory == null)
                        {
                            directory = new DefaultDirectory();
                        }
                    }
                }
                return directory;
            }
        }
    }
}
