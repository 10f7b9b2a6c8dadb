/*
 * Registers a data folder for disk space monitoring. It records the folder, its drive root and its
 * watcher in the shared monitor list, then runs one check at once.
 */
using IO.filesystem.Monitor;
using System.IO;
using IO.filesystem.windows.Path;

namespace IO.filesystem.windows.Monitor
{
    public class WindowsLocalDiskSpaceMonitor : LocalDiskSpaceMonitor
    {
        public WindowsLocalDiskSpaceMonitor(IFilesystemInfo filesystemInfo, LocalDiskSpaceSettings settings) : base(filesystemInfo, settings)
        {
        }

        public override void StartMonitoring(string name, string dataPath, IO.filesystem.Watcher.IFilesystemWatcher filesystemWatcher)
        {
            try
            {
                // If DriveInfo rejects dataPath, the empty catch swallows the exception, so the
                // folder is not registered and no check runs.
                DriveInfo di = new DriveInfo(dataPath);

                if (di != null)
                {
                    DiskspaceMonitorObjects monitoringObjects = new DiskspaceMonitorObjects
                    {
                        Name = name,
                        DataLocation = dataPath,
                        PhysicalDiskPath = filesystemInfo.GetDriveRoot(dataPath),
                        LocalDiskSpaceThresholdReached = false,
                        ReplicaWatcher = filesystemWatcher
                    };
                    // The list is shared with the base class, so adds take its lock.
                    lock (diskMonitorObjects)
                    {
                        diskMonitorObjects.Add(monitoringObjects);
                    }
                }

                Check(); // check directly (and so do not wait some time for the first check)
            }
            catch { }
        }
    }
}
