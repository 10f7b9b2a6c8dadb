/*
 * Carries a settings push from the pipe, parsed the same way as the GetSettings reply, and raised
 * by ApiPoller as SettingsUpdated.
 */
using System.Collections.Generic;
using System.Xml;

namespace API.Response.Pipe
{
    /// <summary>
    /// New client settings: Settings/Setting elements with Key and Value children.
    /// </summary>
    public class UpdateSettings : PipeMessage
    {
        public Dictionary<string, string> Settings { get; private set; } = new Dictionary<string, string>();

        public UpdateSettings(XmlNode pXml) : base(pXml)
        {
            foreach (XmlNode objSetting in pXml.SelectNodes("Settings/Setting"))
            {
                // Later duplicate keys overwrite earlier ones; a missing Key or Value child
                // throws.
                Settings[objSetting.SelectSingleNode("Key").InnerText] = objSetting.SelectSingleNode("Value").InnerText;
            }
        }
    }
}
