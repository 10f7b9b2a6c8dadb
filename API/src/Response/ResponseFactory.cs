/*
 * Turns a reply body into a T by reflection, picking the constructor from the reply's Status so
 * that every failure still yields a T.
 */
using System;
using System.Xml;

namespace API.Response
{
    static class ResponseFactory
    {
        internal static T CreateFromXml<T>(string pXml) where T : IResponse
        {
            try
            {
                string strMessage;
                Status objStatus;
                XmlNode objXmlResponse = null;
                try
                {
                    var objXml = new XmlDocument();
                    // With no resolver, loading never fetches external DTDs or entities.
                    objXml.XmlResolver = null;
                    objXml.LoadXml(pXml);
                    // A missing Response, Status or Message element yields null and throws, and
                    // the catch below turns that into an Error result carrying the exception's
                    // message.
                    objXmlResponse = objXml.SelectSingleNode("Response");
                    string strStatus = objXmlResponse.SelectSingleNode("Status").InnerText;
                    strMessage = objXmlResponse.SelectSingleNode("Message").InnerText;

                    // Enum names or numbers both parse, so "Success" or "1" give Success; unknown
                    // text such as "Failed" becomes Error.
                    if (!Enum.TryParse(strStatus, out objStatus))
                        objStatus = Status.Error;
                }
                catch (Exception objException)
                {
                    objStatus = Status.Error;
                    strMessage = objException.Message;
                }

                // Non-success replies use the two-argument constructor, so their body is never
                // parsed.
                if (objStatus != Status.Success)
                    return (T)Activator.CreateInstance(typeof(T), objStatus, strMessage);

                return (T)Activator.CreateInstance(typeof(T), objStatus, strMessage, objXmlResponse);
            }
            catch (Exception exception)
            {
                // Catches failures inside the chosen constructor, such as a missing child element
                // in a success body, which Activator wraps in TargetInvocationException; the
                // result is Error with the wrapper's message.
                return (T)Activator.CreateInstance(typeof(T), Status.Error, exception.Message);
            }
        }
    }
}
