/*
 * Abstraction for directory existence checks, plus the factory that supplies the instance.
 */
namespace IO.Directory
{
    public interface IDirectory
    {
        #region Methods
        bool Exists(string path);
        #endregion
    }

    public interface IDirectoryFactory
    {
        #region Model
        IDirectory Directory { get; }
        #endregion
    }
}
