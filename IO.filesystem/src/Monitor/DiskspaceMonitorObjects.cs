/*
 * Holds one monitored entry: its name, the physical disk it sits on, a data location, its watcher
 * and whether that disk's space threshold is reached.
 */
namespace IO.filesystem.Monitor
{
    public class DiskspaceMonitorObjects
    {
        public string Name { get; set; }
        public string PhysicalDiskPath { get; set; }
        public string DataLocation { get; set; }
        public IFilesystem Filesystem { get; }
        public Watcher.IFilesystemWatcher ReplicaWatcher { get; set; }

        /// <summary>
        /// LocalDiskSpaceMonitor.Check flips this when the disk's free-space percentage crosses the
        /// threshold setting, and it decides which entries an event names.
        /// </summary>
        public bool LocalDiskSpaceThresholdReached { get; set; }

        public DiskspaceMonitorObjects()
        {

        }
    }
}
