namespace IO.filesystem
{
    /// <summary>
    /// A filesystem: its drive information, path locking, modifications and access control.
    /// </summary>
    public interface IFilesystem : IFilesystemInfo, IFilesystemLocking, IFileSystemModification, IFilesystemAccessibility
    {
    }
}
