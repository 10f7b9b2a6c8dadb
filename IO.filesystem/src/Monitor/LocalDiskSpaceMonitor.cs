using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace IO.filesystem.Monitor
{
    /// <summary>
    /// Monitors the local system partition and
    /// Monitors the physical diskspace where a watcher is working on.
    /// </summary>
    public abstract class LocalDiskSpaceMonitor : ILocalDiskSpaceMonitor
    {
        #region ILog

        private static readonly ILog log = LogManager.GetClassLogger(typeof(LocalDiskSpaceMonitor));

        #endregion ILog

        #region Fields

        private Timer checkTimer;
        private int changeCheckPending;
        protected List<DiskspaceMonitorObjects> diskMonitorObjects = new List<DiskspaceMonitorObjects>();
        private LocalDiskSpaceSettings settings;
        protected IFilesystemInfo filesystemInfo;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// The timer is created here but does not start until Check runs.
        /// </summary>
        public LocalDiskSpaceMonitor(IFilesystemInfo filesystemInfo, LocalDiskSpaceSettings settings)
        {
            this.filesystemInfo = filesystemInfo;
            this.settings = settings;
            TimerSetup();
        }

        #endregion Constructor

        #region Private

        private void TimerSetup()
        {
            checkTimer = new Timer();
            checkTimer.Elapsed += OnDelayElapsed;
            // One-shot timer; Check restarts it after each run, so checks never overlap on the
            // timer.
            checkTimer.AutoReset = false;
        }

        private void StartTimer()
        {
            //Minutes to miliseconds
            checkTimer.Interval = (settings.ElapseInMinutes * 60) * 1000;
            checkTimer.Start();
        }

        #endregion Private

        #region Abstract

        /// <summary>
        /// Start monitoring the local diskspace where the watcher is watching.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dataPath"></param>
        /// <param name="filesystemWatcher"></param>
        public abstract void StartMonitoring(string name, string dataPath, Watcher.IFilesystemWatcher filesystemWatcher);

        #endregion Abstract

        #region Events

        /// <summary>
        /// Raised with the <see cref="LocalDiskSpaceChangedEventArgs"/> when the local diskspace has changed.
        /// </summary>
        public event EventHandler<LocalDiskSpaceChangedEventArgs> LocalDiskSpaceChanged;

        #endregion Events

        #region Methods

        #region Public

        /// <summary>
        /// Stops monitoring the local diskspace where the watcher is watching.
        /// </summary>
        /// <param name="name"></param>
        public void StopMonitoring(string name)
        {
            try
            {
                // Names are matched exactly and only the first match is removed. The lock keeps a
                // running Check from seeing the list change.
                lock (diskMonitorObjects)
                {
                    DiskspaceMonitorObjects monitorObject = diskMonitorObjects.FirstOrDefault(o => o.Name.Equals(name));
                    if (monitorObject != null)
                    {
                        //Unsubscribe
                        monitorObject.ReplicaWatcher.PathsChanged -= OnReplicaWatcherFilesChanged;
                        //Remove from collection
                        diskMonitorObjects.Remove(monitorObject);
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                // The timer stops only when no workspaces are left to monitor.
                if (checkTimer.Enabled && diskMonitorObjects.Count < 1)
                {
                    checkTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Adds the workspaces on the disk whose stored state differs from the new one, so only
        /// real transitions are reported.
        /// </summary>
        private bool MonitoredObjectsContainsResult(string disk, bool thresholdReached, List<DiskspaceMonitorObjects> objectsToChange)
        {
            objectsToChange.AddRange(diskMonitorObjects.Where(o => o.PhysicalDiskPath.Equals(disk) && o.LocalDiskSpaceThresholdReached != thresholdReached));
            return objectsToChange.Count > 0;
        }

        /// <summary>
        /// Returns if the monitored watcher has reached the local diskspace minimum threshold.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsThresholdReached(string name)
        {
            // False when the name is not monitored.
            return diskMonitorObjects.Any(o => o.Name.Equals(name)) && diskMonitorObjects.First(o => o.Name.Equals(name)).LocalDiskSpaceThresholdReached;
        }

        /// <summary>
        /// Checks the monitored diskspaces with their watched workspaces, when the local diskspace threshold has been reached a dispatcher
        /// event <see cref="LocalDiskSpaceChanged"/> will be thrown, where the watcher that is registered with the current local diskspace will
        /// receive the event.
        /// </summary>
        public void Check()
        {
            // Runs on the thread pool, so the caller never waits on disk queries.
            Task.Run(() =>
            {
                System.Threading.Interlocked.Exchange(ref changeCheckPending, 0);
                // Stopped so that a timer tick cannot start another check while this one runs.
                if (checkTimer.Enabled)
                {
                    checkTimer.Stop();
                }

                try
                {
                    lock (diskMonitorObjects)
                    {
                        foreach (string monitoredDisk in diskMonitorObjects.Select(o => o.PhysicalDiskPath).Distinct())
                        {
                            //Get a list of workspaces that need to be updated with the state
                            List<DiskspaceMonitorObjects> affectedCollection = new List<DiskspaceMonitorObjects>();

                            //The local diskspace has reached the minimum threshold that is higher then the minimum settings
                            bool thresholdReached = settings.LocalDiskSpaceThresholdPercentage >= filesystemInfo.GetAvailableSpacePercentage(monitoredDisk);

                            //Collect a list o workspaces that needs to updated with the current state
                            bool hasAffected = MonitoredObjectsContainsResult(monitoredDisk, thresholdReached, affectedCollection);
                            
                            //If the local diskspace has reached the threshold, and a workspaces is located on that local diskspace this watcher needs to be
                            //updated with the thresholdReached state 
                            if (thresholdReached && hasAffected)
                            {
                                //Local diskspace threshold reached, need to pauze the watcher synchronisation.
                                log.Info($"Disk {monitoredDisk} has {filesystemInfo.GetAvailableSpacePercentage(monitoredDisk)}% space left and contains {affectedCollection.Count} vaults that needs to be disconected.");
                                foreach (DiskspaceMonitorObjects monitorObject in affectedCollection)
                                {
                                    monitorObject.LocalDiskSpaceThresholdReached = true;
                                    // While space is low, each change the workspace watcher
                                    // reports triggers another check, so recovery is seen without
                                    // waiting for the interval.
                                    monitorObject.ReplicaWatcher.PathsChanged += OnReplicaWatcherFilesChanged;
                                }
                            }
                            //If there was still a threshold reached, but the local diskspace minimum value exceeded the threshold for the given disk again
                            else if (!thresholdReached && hasAffected)
                            {
                                log.Info($"Disk {monitoredDisk} has again sufficiant space left and contains {affectedCollection.Count} vaults that needs to be conected.");
                                foreach (DiskspaceMonitorObjects monitorObject in affectedCollection)
                                {
                                    monitorObject.LocalDiskSpaceThresholdReached = false;
                                    // Once space has recovered, change-driven checks stop and only
                                    // the timer is used.
                                    monitorObject.ReplicaWatcher.PathsChanged -= OnReplicaWatcherFilesChanged;
                                }
                            }

                            //There are workspaces for this given disk and the event can be raised.
                            if (hasAffected && LocalDiskSpaceChanged != null)
                            {
                                try
                                {
                                    //Within the given affectedCollection, all entries have the same state in LocalDiskSpaceThreholdReached, pickup the first one.
                                    LocalDiskSpaceChanged?.Invoke(this, new LocalDiskSpaceChangedEventArgs(affectedCollection.Select(o=>o.Name).ToList(), affectedCollection.First().LocalDiskSpaceThresholdReached, monitoredDisk));
                                }
                                catch
                                {
                                   //ignored
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }

                //Restart the timer on settings interval time.
                if (diskMonitorObjects.Count > 0)
                {
                    // Restarts the interval timer only while workspaces are being monitored.
                    StartTimer();
                }
            });
        }

        #endregion Public

        #region Private

        private void OnDelayElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Check();
        }

        private void OnReplicaWatcherFilesChanged(object sender, Watcher.FSChangeEventArgs e)
        {
            // One pending check covers every change reported until it starts, so a burst of
            // changes does not queue a check per change.
            if (System.Threading.Interlocked.Exchange(ref changeCheckPending, 1) == 0)
            {
                Check();
            }
        }

        public void UpdateSettings(LocalDiskSpaceSettings settings)
        {
            // A new interval takes effect the next time the timer starts.
            this.settings = settings;
        }

        #endregion Private

        #endregion Methods
    }
}
