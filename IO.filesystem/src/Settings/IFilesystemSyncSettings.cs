using System.Diagnostics;

namespace IO.filesystem.Settings
{
    /// <summary>
    /// Represents settings for a <see cref="FilesystemSync"/>.
    /// </summary>
    public interface IFilesystemSyncSettings
    {
        /// <summary>
        ///  Gets the location of the program files.
        /// </summary>
        string ProgFilesDir { get; }
  
        /// <summary>
        /// Gets the location of the unison executeable.
        /// </summary>
        string UnisonExe { get; }

        /// <summary>
        /// Process priority class to use for the sync process.
        /// </summary>
        ProcessPriorityClass Priority { get; }
    }
}
