/*
 * Logon reply: the success constructor copies the Token element's text into AuthToken, while error
 * replies leave it null.
 */
using System.Xml;

namespace API.Response
{
    public class Logon : Response
    {
        public string AuthToken { get; private set; }

        public Logon(Status pStatus, string pMessage) : base(pStatus, pMessage)
        {
        }

        public Logon(Status pStatus, string pMessage, XmlNode pXml) : base(pStatus, pMessage)
        {
            AuthToken = pXml.SelectSingleNode("Token").InnerText;
        }
    }
}
