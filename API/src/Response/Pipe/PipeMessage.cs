using System;
using System.Xml;

namespace API.Response.Pipe
{
    /// <summary>
    /// One notice from the controller's pipe: a PipeMessage element whose Type child names the
    /// notice class, and whose AccountName child names the account (the server user name) it is
    /// meant for.
    /// </summary>
    public abstract class PipeMessage
    {
        public string AccountName { get; set; }

        protected PipeMessage()
        {
        }

        protected PipeMessage(XmlNode pXml)
        {
            AccountName = Text(pXml, "AccountName");
        }

        /// <summary>
        /// The text of a child element, or "" when the element is missing.
        /// </summary>
        protected static string Text(XmlNode pXml, string pName)
        {
            return pXml.SelectSingleNode(pName)?.InnerText ?? "";
        }

        /// <summary>
        /// Dates travel as Unix time in seconds; an empty element gives null.
        /// </summary>
        internal static DateTime? Dstamp(XmlNode pXml, string pName)
        {
            var text = pXml.SelectSingleNode(pName)?.InnerText;
            if (string.IsNullOrWhiteSpace(text))
                return null;

            return DateTimeOffset.FromUnixTimeSeconds((long)double.Parse(text, System.Globalization.CultureInfo.InvariantCulture)).UtcDateTime;
        }

        /// <summary>
        /// Builds the notice named by the Type child; an unknown type gives null, so a newer
        /// controller's notices are skipped.
        /// </summary>
        public static PipeMessage Create(XmlNode pXml)
        {
            switch (Text(pXml, "Type"))
            {
                case nameof(UpdatePassword): return new UpdatePassword(pXml);
                case nameof(StartAccountTrial): return new StartAccountTrial(pXml);
                case nameof(EndAccountTrial): return new EndAccountTrial(pXml);
                case nameof(AccountConfirmed): return new AccountConfirmed(pXml);
                case nameof(UpdateAccountInfo): return new UpdateAccountInfo(pXml);
                case nameof(UpdateSettings): return new UpdateSettings(pXml);
                case nameof(UpdateWorkspace): return new UpdateWorkspace(pXml);
                case nameof(NewWorkspace): return new NewWorkspace(pXml);
                case nameof(DeleteLocalWorkspace): return new DeleteLocalWorkspace(pXml);
                case nameof(UpdateUserList): return new UpdateUserList(pXml);
                default: return null;
            }
        }
    }

    /// <summary>
    /// Notices about one workspace carry its name.
    /// </summary>
    public abstract class WorkspacePipeMessage : PipeMessage
    {
        public string WorkspaceName { get; set; }

        protected WorkspacePipeMessage(XmlNode pXml) : base(pXml)
        {
            WorkspaceName = Text(pXml, "WorkspaceName");
        }
    }

    public class PipeMessageEventArgs<T> : EventArgs where T : PipeMessage
    {
        public T PipeMessage { get; private set; }

        public PipeMessageEventArgs(T pPipeMessage)
        {
            PipeMessage = pPipeMessage;
        }
    }
}
