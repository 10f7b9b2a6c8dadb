/*
 * Carries one or more filesystem events to PathsChanged subscribers; a single event is wrapped in
 * a one-item list.
 */
using System;
using System.Collections.Generic;

namespace IO.filesystem.Watcher
{
    public class FSChangeEventArgs : EventArgs
    {
        public FSChangeEventArgs(IFilesystemEvent e)
        {
            Changes = new List<IFilesystemEvent> { e};
        }
        public FSChangeEventArgs(IEnumerable<IFilesystemEvent> events)
        {
            // Stores the given sequence itself; it is not enumerated or copied here.
            Changes = events;
        }
        public IEnumerable<IFilesystemEvent> Changes { get; internal set; }
    }
}
