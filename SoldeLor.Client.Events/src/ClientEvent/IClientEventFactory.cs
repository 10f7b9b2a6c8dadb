/*
 * Builds a client event info from a path, an event type and a node type.
 */
using IO.Path;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.ClientEvent

{
    public interface IClientEventFactory
    {
        IClientEventInfo Create(IPath path, EventType eventType, IO.NodeType nodeType);
    }
}
