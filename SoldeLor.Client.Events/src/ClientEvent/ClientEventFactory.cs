/*
 * Builds a client event info object by passing the path, event type and node type straight to the
 * ClientEventInfo constructor.
 */
using SoldeLor.Client.DB;
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;
using IO.Path;
using SoldeLor.Utilities;

namespace SoldeLor.ClientEvent
{
    public class ClientEventFactory : IClientEventFactory
    {
        public ClientEventFactory()
        {

        }
        public IClientEventInfo Create(IPath path, EventType eventType, IO.NodeType nodeType)
        {
            return new ClientEventInfo(path, eventType, nodeType);
        }
    }
}
