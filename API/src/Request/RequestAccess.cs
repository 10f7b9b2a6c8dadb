/*
 * Controller request sending Task RequestAccess with the given Token.
 */
namespace API.Request
{
    public class RequestAccess : ControllerRequest
    {
        public RequestAccess(string pToken)
        {
            Params.Add("Token", pToken);
        }
    }
}
