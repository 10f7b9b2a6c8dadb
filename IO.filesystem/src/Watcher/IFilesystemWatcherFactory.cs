namespace IO.filesystem.Watcher
{
    /// <summary>
    /// Represents a factory for creating instances of <see cref="IFilesystemWatcher"/>.
    /// </summary>
    public interface IFilesystemWatcherFactory
    {
        /// <summary>
        /// Creates the <see cref="IFilesystemWatcher"/> for a worksace named <paramref name="workspaceName"/>. The watcher will watch
        /// the given <paramref name="rootPath"/>.
        /// </summary>
        /// <param name="workspaceName">The name of the workspace where the <see cref="IFilesystemWatcher"/> needs to watch.</param>
        /// <param name="rootPath">The root path where the <see cref="IFilesystemWatcher"/> needs to watch.</param>
        /// <param name="buffer"></param>
        /// <returns>
        /// A <see cref="IFilesystemWatcher"/>.
        /// </returns>
        IFilesystemWatcher Create(string workspaceName, Path.IPath rootPath, int buffer);
    }
}
