using System.Collections.Generic;
namespace IO.filesystem
{
    /// <summary>
    /// Represents actions that have to with the modification of the filesystem.
    /// </summary>
    public interface IFileSystemActions
    {
        bool AddFile(IFileNode fileNode);
        bool UpdateFile(string relativePath, IFileNode fileNode);
        bool UpdateFileProperties(string relativePath, IFileNode fileNode);
        /// <summary>
        /// The overload with newName takes a name alongside the removal.
        /// </summary>
        bool RemoveFile(string relativePath, string newName);
        bool RemoveFile(string relativePath);
        bool AddDirectory(IDirectoryNode directoryNode);
        bool UpdateDirectory(string relativePath, IDirectoryNode directoryNode);
        bool UpdateDirectoryProperties(string relativePath, IDirectoryNode directoryNode);
        bool RemoveDirectory(string relativePath, string newName);
        bool RemoveDirectory(string relativePath);
        /// <summary>
        /// Returns a success flag and not the hash.
        /// </summary>
        bool CalculateHash(string relativePath);
        bool NodeExists(string relativePath);
    }

    /// <summary>
    /// Represents modifications for the <see cref="IFilesystem"/>.
    /// </summary>
    public interface IFileSystemModification
    {
        /// <summary>
        /// Sets the icon for the given file based on the in <paramref name="iconLocation"/> given .ico file. Where the icon should be set is
        /// at the location of <paramref name="pathWhereTheIconIsSet"/> this path should be absolute.
        /// </summary>
        /// <param name="iconLocation"></param>
        /// <param name="pathWhereTheIconIsSet"></param>
        /// <returns><see langword="true"/> if the icon has been set for the object at the target location, <see langword="false"/> otherwise</returns>
        bool SetIcon(string iconLocation, string pathWhereTheIconIsSet);

        /// <summary>
        /// Renames the root directory
        /// </summary>
        /// <param name="oldLabel"></param>
        /// <param name="newLabel"></param>
        /// <returns><see langword="true"/> if the rootdirectorye has been renamed,<see langword="false"/> otherwise</returns>
        bool RenameDisk(string oldLabel, string newLabel);

    }

    /// <summary>
    /// Represents the <see cref="IFilesystem"/> accessibilities
    /// </summary>
    public interface IFilesystemAccessibility
    {
        /// <summary>
        /// Set filesystem access to <paramref name="pPathAccessInfo"/>. <paramref name="pSyncer"/> will retain full control.
        /// </summary>
        /// <param name="pPathAccessInfo"></param>
        /// <param name="pSyncer"></param>
        void SetAccessToPath(Filesystem.PathAccessInfo pPathAccessInfo, string pSyncer);
        /// <summary>
        /// Set access to several filesystem paths. <paramref name="pSyncer"/> will retain full control.
        /// </summary>
        /// <param name="pPathAccessInfos"></param>
        /// <param name="pSyncer"></param>
        void SetAccessToPaths(IEnumerable<Filesystem.PathAccessInfo> pPathAccessInfos, string pSyncer);
        /// <summary>
        /// Resets access to filesystem path.
        /// </summary>
        /// <param name="path"></param>
        void ResetAccessToPath(Path.IPath path);
        /// <summary>
        /// Reset prevent on changes on replica.
        /// </summary>
        void ExitReadOnlyDrive();
        /// <summary>
        /// Prevent any changes on replica.
        /// </summary>
        void StartReadOnlyDrive();
        /// <summary>
        /// Set or Unset Delete protection.
        /// </summary>
        /// <param name="path">Path to workspaceroot for delete protection.</param>
        /// <param name="on"><see langword="true"/> Sets deleteprotection. <see langword="false"/> Unsets deleteprotection</param>
        void SetDeleteProtection(Path.IPath path, bool on);
    }
}
