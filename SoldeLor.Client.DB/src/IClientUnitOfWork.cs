/*
 * Extends the workspace unit of work with the client-only repositories for ignored events,
 * unhandled filesystem events, other unhandled events and paths queued for indexing.
 */
using SoldeLor.DB.UnitOfWork;
using DB.UnifOfWork;
using SoldeLor.DB.Repository;
using SoldeLor.Client.DB.Repository.Index;

namespace SoldeLor.Client.DB
{
    public interface IClientUnitOfWork : IWorkspaceUnitOfWork
    {
        IIgnoreEventRepository IgnoreEvents { get; }
        IUnhandledFileSystemEventRepository UnhandledFileSystemEvents { get; }
        IIndexPathRepository PathsToIndex { get; }
        IUnhandledEventRepository UnhandledEvents { get; }
    }
}
