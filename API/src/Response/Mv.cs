/*
 * Move reply with only Status and Message; the success constructor ignores the XML body.
 */
using System.Xml;

namespace API.Response
{
    public class Mv : Response
    {
        public Mv(Status pStatus, string pMessage) : base(pStatus, pMessage)
        {
        }

        public Mv(Status pStatus, string pMessage, XmlNode pXml) : base(pStatus, pMessage)
        {
        }
    }
}
