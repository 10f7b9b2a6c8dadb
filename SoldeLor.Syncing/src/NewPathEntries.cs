/*
 * Groups the local and remote events found for new paths with recursive information for each path,
 * keyed by IPath. As a struct, its copies share the same lists and dictionary.
 */
using IO.Path;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using System.Collections.Generic;

namespace SoldeLor.Syncing
{
    public struct NewPathEntries
    {
        public List<DB.Models.Event> LocalEvents { get; set; }
        public List<DB.Models.Event> RemoteEvents { get; set; }
        public Dictionary<IPath, RecursivePathInfo> RecursivePaths { get; set; }
    }
}
