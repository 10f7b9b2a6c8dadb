/*
 * Declares storage for ready-made unhandled events, with single and batch creation and a clear
 * that returns a list.
 */
using DB.Repository;
using System.Collections.Generic;
using IO.filesystem.Watcher;

namespace SoldeLor.Client.DB
{
    public interface IUnhandledEventRepository : IRepository<UnhandledEvent>
    {
        UnhandledEvent Create(UnhandledEvent @event);
        List<UnhandledEvent> Create(List<UnhandledEvent> events);
        List<UnhandledEvent> ClearUnhandledEvents();
    }

}
