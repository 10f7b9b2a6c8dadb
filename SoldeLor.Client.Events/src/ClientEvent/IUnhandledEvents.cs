/*
 * Contract for keeping events that were not handled, with an explicit way to open and close a
 * continuous database connection.
 */
using System.Collections.Generic;
using SoldeLor.Client.DB;
using SoldeLor.DB;
using SoldeLor.DB.Models;

namespace SoldeLor.ClientEvent
{
    using Event = SoldeLor.DB.Models.Event;

    public interface IUnhandledEvents
    {
        List<UnhandledEvent> ClearAllUnhandledEvents();
        bool CloseContinuousDatabaseConnection();
        UnhandledEvent Create(Event evnt);
        List<UnhandledEvent> Create(List<Event> events);
        void Dispose();
        List<UnhandledEvent> GetAll();
        bool OpenContinuousDatabaseConnection();
    }
}
