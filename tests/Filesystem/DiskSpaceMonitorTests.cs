/*
 * Runs the Windows disk space monitor on the drive of the temp folder. It checks that a workspace
 * is reported once when its disk crosses the threshold and again when it drops back below it.
 * Events go into a blocking collection, so the test can wait for each one with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using IO.filesystem.Monitor;
using IO.filesystem.windows;
using IO.filesystem.windows.Monitor;
using IO.filesystem.windows.Path;
using IO.filesystem.windows.Watcher;
using Xunit;

namespace SoldeLor.Tests.Filesystem
{
    public class DiskSpaceMonitorTests
    {
        [Fact]
        public void WorkspaceIsReportedWhenItsDiskCrossesTheThresholdAndWhenItRecovers()
        {
            string root = Path.GetTempPath();
            var changes = new BlockingCollection<LocalDiskSpaceChangedEventArgs>();
            var filesystem = new WindowsFilesystem();
            // With the threshold at 100 percent, the first report must say reached. The ten-minute
            // interval leaves the explicit Check below to produce the second report.
            var monitor = new WindowsLocalDiskSpaceMonitor(filesystem, new LocalDiskSpaceSettings { ElapseInMinutes = 10, LocalDiskSpaceThresholdPercentage = 100 });
            monitor.LocalDiskSpaceChanged += (o, e) => changes.Add(e);
            using (var watcher = new WindowsFilesystemWatcher("ws", WindowsPath.CreateFromAbsolutePath(root, root), 0))
            {
                // Starting to monitor reports straight away; the event names the workspace, the
                // drive root of the path and sets the workspace flag.
                monitor.StartMonitoring("ws", root, watcher);
                Assert.True(changes.TryTake(out var reached, 5000));
                Assert.True(reached.ThresholdReached);
                Assert.Equal(new[] { "ws" }, reached.AffectedLocations);
                Assert.Equal(filesystem.GetDriveRoot(root), reached.DiskRoot);
                Assert.True(monitor.IsThresholdReached("ws"));

                // Dropping the threshold to zero and checking by hand yields the recovery event
                // and clears the flag before monitoring stops.
                monitor.UpdateSettings(new LocalDiskSpaceSettings { ElapseInMinutes = 10, LocalDiskSpaceThresholdPercentage = 0 });
                monitor.Check();
                Assert.True(changes.TryTake(out var recovered, 5000));
                Assert.False(recovered.ThresholdReached);
                Assert.False(monitor.IsThresholdReached("ws"));
                monitor.StopMonitoring("ws");
            }
        }
    }
}
