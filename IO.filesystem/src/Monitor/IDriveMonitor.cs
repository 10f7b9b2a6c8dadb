namespace IO.filesystem.Monitor
{
    /// <summary>
    /// Represents a monitor that can monitor a <see cref="IFilesystem"/> for changes.
    /// </summary>
    public interface IDriveMonitor
    {
        /// <summary>
        /// The filesystem this monitor observes.
        /// </summary>
        IFilesystem Filesystem { get; }
        
        /// <summary>
        /// Returns if the monitored <see cref="IFilesystem"/> has reached the local diskspace minimum threshold.
        /// </summary>
        bool LocalDiskSpaceThresholdReached { get; }
    }
}
