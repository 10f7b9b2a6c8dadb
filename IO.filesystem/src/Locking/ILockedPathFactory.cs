namespace IO.filesystem.Locking
{
    /// <summary>
    /// Represents a factory for creating an instance of <see cref="ILockedPath"/>.
    /// </summary>
    public interface ILockedPathFactory
    {
        /// <summary>
        /// Returns an <see cref="ILockedPath"/> for a given <paramref name="info"/>
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        ILockedPath GetInstance(LockedPathInfo info);
    }
}
