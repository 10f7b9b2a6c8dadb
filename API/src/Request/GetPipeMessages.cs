namespace API.Request
{
    /// <summary>
    /// Collects the notices the controller keeps for the account of the token and this location;
    /// the controller hands each notice out once.
    /// </summary>
    public class GetPipeMessages : ControllerTokenRequest
    {
        public GetPipeMessages(string pToken, string pLocationID, string pClientVersion) : base(pToken)
        {
            Params.Add("LocationID", pLocationID);
            Params.Add("ClientVersion", pClientVersion);
        }
    }
}
