using System;
using System.Xml;
using API.Response;
using API.Response.Pipe;

namespace API.Account
{
    /// <summary>
    /// The account profile from GetAccountInfo. Dates travel as Unix time in seconds and an
    /// empty element means no date; flags as "True"/"False". SSLTunnelCert is the base64 PFX of
    /// the account's certificate (only when it was asked for) and SSLTunnelCertHash its hash.
    /// </summary>
    public class AccountInfo : API.Response.Response
    {
        public bool IsTrial { get; set; }
        public DateTime? TrialExpiryDstamp { get; set; }
        public bool Confirmed { get; set; }
        public DateTime? ConfirmationExpiryDstamp { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string TwoFactorSecret { get; set; }
        public DateTime? PasswordExpiryDstamp { get; set; }
        public string SSLTunnelCert { get; set; }
        public string SSLTunnelCertHash { get; set; }

        public AccountInfo(Status pStatus, string pMessage) : base(pStatus, pMessage)
        {
        }

        public AccountInfo(Status pStatus, string pMessage, XmlNode pXml) : base(pStatus, pMessage)
        {
            IsTrial = bool.TryParse(Text(pXml, "IsTrial"), out bool trial) && trial;
            TrialExpiryDstamp = PipeMessage.Dstamp(pXml, "TrialExpiryDstamp");
            Confirmed = bool.TryParse(Text(pXml, "Confirmed"), out bool confirmed) && confirmed;
            ConfirmationExpiryDstamp = PipeMessage.Dstamp(pXml, "ConfirmationExpiryDstamp");
            FirstName = Text(pXml, "FirstName");
            LastName = Text(pXml, "LastName");
            // The email is required; a reply without it throws and becomes an Error reply.
            Email = pXml.SelectSingleNode("Email").InnerText;
            TwoFactorSecret = Text(pXml, "TwoFactorSecret");
            PasswordExpiryDstamp = PipeMessage.Dstamp(pXml, "PasswordExpiryDstamp");
            SSLTunnelCert = Text(pXml, "SSLTunnelCert");
            SSLTunnelCertHash = Text(pXml, "SSLTunnelCertHash");
        }

        private static string Text(XmlNode pXml, string pName)
        {
            return pXml.SelectSingleNode(pName)?.InnerText ?? "";
        }
    }

    public interface IAccountApi
    {
        /// <summary>
        /// Throws ApiException when the controller does not answer with Success.
        /// </summary>
        AccountInfo GetAccountInfo(string pToken, bool pIncludeCertificate, string pPassword);
    }
}
