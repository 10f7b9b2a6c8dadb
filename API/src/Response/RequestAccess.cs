/*
 * Describes the account a token belongs to: on success, AccountName and Email are read from the
 * AccountName and AccountEmail elements. The parameterless constructor makes a Success reply with
 * an empty message and null fields, which the public setters can fill.
 */
using System.Xml;

namespace API.Response
{
    public interface IRequestAccess : IResponse
    {
        string AccountName { get; }
        string Email { get; }
    }

    public class RequestAccess : Response, IRequestAccess
    {
        public string AccountName { get; set; }
        public string Email { get; set; }

        public RequestAccess() : base(Status.Success, "")
        {
        }

        public RequestAccess(Status pStatus, string pMessage) : base(pStatus, pMessage)
        {
        }

        public RequestAccess(Status pStatus, string pMessage, XmlNode pXml) : base(pStatus, pMessage)
        {
            AccountName = pXml.SelectSingleNode("AccountName").InnerText;
            Email = pXml.SelectSingleNode("AccountEmail").InnerText;
        }
    }
}
