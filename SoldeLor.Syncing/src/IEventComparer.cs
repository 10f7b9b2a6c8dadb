/*
 * Compares path entries in two forms, each with synchronous and task-based methods and
 * cancellation through ITokenCancelled. New-path entries yield compare events, while recursive
 * entries yield compare infos. RecursivePathEntries bundles local and remote database events and
 * node infos for one comparison, and RecursivePathInfo pairs an event type with a recursive mode.
 * Only the synchronous recursive method has an overload with an extra flag.
 */
using SoldeLor.Event;
using SoldeLor.Cancellation;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace SoldeLor.Syncing
{
    public struct RecursivePathInfo
    {
        public DB.EventType EventType;
        public DB.RecursiveMode Mode;
    }

    public struct RecursivePathEntries
    {
        public List<DB.Models.Event> LocalEvents;
        public List<DB.Models.Event> RemoteEvents;
        public List<IO.INodeInfo> LocalNodes;
        public List<IO.INodeInfo> RemoteNodes;
    }

    public interface IEventComparer : ITokenCancelled
    {
        List<ICompareEvent> Compare(NewPathEntries entries);
        List<ICompareInfo> Compare(RecursivePathEntries entries);

        List<ICompareInfo> Compare(RecursivePathEntries entries, bool forceHasRecursiveEvent);

        Task<List<ICompareEvent>> CompareAsync(NewPathEntries entries);
        Task<List<ICompareInfo>> CompareAsync(RecursivePathEntries entries);
    }
}
