using System.Security.Cryptography;

namespace IO.filesystem
{
    /// <summary>
    /// Represents drive information
    /// </summary>
    public interface IFilesystemInfo
    {
        long GetAvailableSpace(string drivePath);
        /// <summary>
        /// The percentage is a whole number; the monitor compares it to its threshold.
        /// </summary>
        int GetAvailableSpacePercentage(string drivePath);
        /// <summary>
        /// Get the diskroot for the given physical <paramref name="path"/>.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string GetDriveRoot(Path.IPath path);
        /// <summary>
        /// Get the disk root for the given physical <paramref name="path"/>.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string GetDriveRoot(string path);
        /// <summary>
        /// Returns the directory size for a given <paramref name="path"/>.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        long GetDirectorySize(Path.IPath path);
        /// <summary>
        /// Returns the fullpath for a given <paramref name="fileName"/>.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>Fullpath for <paramref name="fileName"/></returns>
        string GetFilePathFromResources(string fileName);
        /// <summary>
        /// Returns the the root direcotory in the dos box the file system is mounted.
        /// </summary>
        /// <returns></returns>
        string GetMountDir();
        /// <summary>
        /// Returns the nested direcotory the file system is mounted.
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        string GetMountDir(string label);
        /// <summary>
        /// Returns the resource folder.
        /// </summary>
        /// <returns>Path for resource folder</returns>
        string GetResourceFolder();
    }
}
