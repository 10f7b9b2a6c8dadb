/*
 * Parses the pipe reply into PipeMessage objects in document order; a notice whose Type
 * PipeMessage.Create does not know comes back null and is dropped.
 */
using System.Collections.Generic;
using System.Xml;
using API.Response.Pipe;

namespace API.Response
{
    /// <summary>
    /// The notices waiting for one account: PipeMessages/PipeMessage elements.
    /// </summary>
    public class GetPipeMessages : Response
    {
        public List<PipeMessage> PipeMessages { get; private set; } = new List<PipeMessage>();

        /// <summary>
        /// Used without XML; the list then stays empty.
        /// </summary>
        public GetPipeMessages(Status pStatus, string pMessage) : base(pStatus, pMessage)
        {
        }

        public GetPipeMessages(Status pStatus, string pMessage, XmlNode pXml) : base(pStatus, pMessage)
        {
            // No matching elements leave an empty list.
            foreach (XmlNode objNode in pXml.SelectNodes("PipeMessages/PipeMessage"))
            {
                var objMessage = PipeMessage.Create(objNode);
                if (objMessage != null)
                    PipeMessages.Add(objMessage);
            }
        }
    }
}
