/*
 * Declares storage that wraps raw filesystem watcher events as unhandled records, one at a time or
 * in batches, and clears them all.
 */
using System.Collections.Generic;
using DB.Repository;
using IO.filesystem.Watcher;

namespace SoldeLor.Client.DB
{
    public interface IUnhandledFileSystemEventRepository : IRepository<UnhandledFileSystemEvent>
    {
        UnhandledFileSystemEvent Create(IFilesystemEvent fsEvent);
        List<UnhandledFileSystemEvent> Create(List<IFilesystemEvent> fsEvents);
        List<UnhandledFileSystemEvent> ClearUnhandledFileSystemEvents();
    }

}
