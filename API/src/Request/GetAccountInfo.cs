namespace API.Request
{
    /// <summary>
    /// Asks for the profile of the account the token belongs to; the certificate is sent along
    /// only when asked for.
    /// </summary>
    public class GetAccountInfo : ControllerTokenRequest
    {
        public GetAccountInfo(string pToken, bool pIncludeCertificate, string pPassword) : base(pToken)
        {
            Params.Add("IncludeCertificate", pIncludeCertificate.ToString());

            if (!string.IsNullOrEmpty(pPassword))
            {
                Params.Add("Password", pPassword);
            }
        }
    }
}
