/*
 * Contract for gathering sync input under a path: either only new events, or events plus full node
 * listings. Each has a blocking and a task-returning form, and IsGathering reports a gather in
 * progress.
 */
using IO.Path;
using SoldeLor.Cancellation;
using SoldeLor.Replica;
using SoldeLor.Syncing;
using System.Threading.Tasks;
using SoldeLor.DB;
using SoldeLor.DB.Models;

namespace SoldeLor.Client.Syncing
{
    public interface ISyncEventGatherer
        : ITokenCancelled
    { 
        bool IsGathering { get; }
        
        RecursivePathEntries GetRecursiveEventsFromPath(IPath path);
        Task<RecursivePathEntries> GetRecursiveEventsFromPathAsync(IPath path);
        NewPathEntries GetNewEventsFromPath(IPath path);
        Task<NewPathEntries> GetNewEventsFromPathAsync(IPath path);
    }
}
