/*
 * Controller request asking for fileservers; it sends only Task and Token.
 */
namespace API.Request
{
    public class GetFileservers : ControllerTokenRequest
    {
        public GetFileservers(string pToken): base(pToken)
        {
        }
    }
}
