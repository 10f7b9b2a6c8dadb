using Newtonsoft.Json.Linq;

namespace Messaging.Serialization
{
    /// <summary>
    /// What one binary frame holds: the message's type ("Namespace.Class, Assembly") and the
    /// message itself as JSON.
    /// </summary>
    public class Envelope
    {
        public string Type { get; set; }

        public JToken Message { get; set; }
    }
}
