/*
 * Creates watchers of a type chosen at runtime. Set records the type, and Get builds an instance
 * through reflection.
 */
namespace IO.filesystem.Watcher
{
    /// <summary>
    /// Factory for creating <see cref="IFilesystemWatcher"/>.
    /// </summary>
    public static class FilesystemWatcherFactory
    {
        private static System.Type FSType;

        public static void Set<T>() where T : IFilesystemWatcher
        {
            FSType = typeof(T);
        }

        public static IFilesystemWatcher Get(string name, Path.IPath rootPath, int buffer)
        {
           
            // Set must run first. The type needs a public constructor taking (string, IPath, int)
            // in that order, or Activator throws.
            return (IFilesystemWatcher) System.Activator.CreateInstance( FSType, new object[] { name, rootPath, buffer });
        }
    }
}
