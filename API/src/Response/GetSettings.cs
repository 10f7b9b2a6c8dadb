/*
 * Reads the settings reply into a key-to-value dictionary, which SettingsApi.GetSettings returns.
 */
using System.Collections.Generic;
using System.Xml;

namespace API.Response
{
    /// <summary>
    /// The client settings: Settings/Setting elements with Key and Value children.
    /// </summary>
    public class GetSettings : Response
    {
        public Dictionary<string, string> Settings { get; private set; } = new Dictionary<string, string>();

        public GetSettings(Status pStatus, string pMessage) : base(pStatus, pMessage)
        {
        }

        public GetSettings(Status pStatus, string pMessage, XmlNode pXml) : base(pStatus, pMessage)
        {
            foreach (XmlNode objSetting in pXml.SelectNodes("Settings/Setting"))
            {
                // A repeated Key keeps the last Value; a Setting missing its Key or Value child
                // throws NullReferenceException at InnerText.
                Settings[objSetting.SelectSingleNode("Key").InnerText] = objSetting.SelectSingleNode("Value").InnerText;
            }
        }
    }
}
