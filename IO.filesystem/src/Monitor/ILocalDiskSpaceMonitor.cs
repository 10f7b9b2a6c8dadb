using System;
namespace IO.filesystem.Monitor
{
    /// <summary>
    /// Represents a monitor which monitors the local diskspace for free space.
    /// </summary>
    public interface ILocalDiskSpaceMonitor
    {
        /// <summary>
        /// Raised with the <see cref="LocalDiskSpaceChangedEventArgs"/> when the local diskspace has changed.
        /// </summary>
        event EventHandler<LocalDiskSpaceChangedEventArgs> LocalDiskSpaceChanged;

        /// <summary>
        /// Start monitoring the local diskspace where the watcher is watching.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dataPath"></param>
        /// <param name="filesystemWatcher"></param>
        void StartMonitoring(string name, string dataPath, Watcher.IFilesystemWatcher filesystemWatcher);

        /// <summary>
        /// Stops monitoring the local diskspace where the watcher is watching.
        /// </summary>
        /// <param name="name"></param>
        void StopMonitoring(string name);

        /// <summary>
        /// Checks the monitored diskspace with their watched workspaces, when the local diskspace threshold has been reached a dispatcher
        /// event <see cref="LocalDiskSpaceChanged"/> will be thrown, where the watcher that is registered with the current local diskspace will
        /// receive the event.
        /// </summary>
        void Check();

        /// <summary>
        /// Returns if the monitored watcher has reached the local diskspace minimum threshold.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool IsThresholdReached(string name);

        /// <summary>
        /// Replaces the interval and the threshold together.
        /// </summary>
        void UpdateSettings(LocalDiskSpaceSettings settings);
    }

    public struct LocalDiskSpaceSettings
    {
        /// <summary>
        /// Interval in minutes between periodic checks.
        /// </summary>
        public double ElapseInMinutes;
        /// <summary>
        /// Free-space percentage at or below which the threshold counts as reached.
        /// </summary>
        public double LocalDiskSpaceThresholdPercentage;
    }
}
