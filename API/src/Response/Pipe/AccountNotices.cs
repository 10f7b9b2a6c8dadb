using System;
using System.Xml;

namespace API.Response.Pipe
{
    /// <summary>
    /// The account's password was changed elsewhere; carries the certificate to keep when the
    /// saved password no longer logs on.
    /// </summary>
    public class UpdatePassword : PipeMessage
    {
        public string SSLTunnelCertificate { get; set; }

        public UpdatePassword(XmlNode pXml) : base(pXml)
        {
            SSLTunnelCertificate = Text(pXml, "SSLTunnelCertificate");
        }
    }

    public class StartAccountTrial : PipeMessage
    {
        public DateTime TrialExpiryDstamp { get; set; }

        public StartAccountTrial(XmlNode pXml) : base(pXml)
        {
            TrialExpiryDstamp = Dstamp(pXml, "TrialExpiryDstamp") ?? DateTime.MinValue;
        }
    }

    public class EndAccountTrial : PipeMessage
    {
        public EndAccountTrial(XmlNode pXml) : base(pXml)
        {
        }
    }

    public class AccountConfirmed : PipeMessage
    {
        public AccountConfirmed(XmlNode pXml) : base(pXml)
        {
        }
    }

    /// <summary>
    /// The profile changed; the client fetches it again with GetAccountInfo.
    /// </summary>
    public class UpdateAccountInfo : PipeMessage
    {
        public UpdateAccountInfo(XmlNode pXml) : base(pXml)
        {
        }
    }
}
