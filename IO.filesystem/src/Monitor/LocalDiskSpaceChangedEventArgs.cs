using System;
using System.Collections.Generic;

namespace IO.filesystem.Monitor
{
    /// <summary>
    /// Reports that the workspaces on one disk have crossed the free-space threshold, in either
    /// direction.
    /// </summary>
    public class LocalDiskSpaceChangedEventArgs : EventArgs
    {
        public List<string> AffectedLocations { get; set; }

        public bool ThresholdReached { get; set; }

        public string DiskRoot { get; set; }

        /// <summary>
        /// Event that will be raised when the local diskspace has changed.
        /// </summary>
        /// <param name="affectedLocation"></param>
        /// <param name="thresholdReached"></param>
        /// <param name="diskRoot"></param>
        public LocalDiskSpaceChangedEventArgs(List<string> affectedLocation, bool thresholdReached, string diskRoot)
        {
            AffectedLocations = affectedLocation;
            ThresholdReached = thresholdReached;
            DiskRoot = diskRoot;
        }

    }
}
