/*
 * Base for controller requests authenticated by a Token parameter.
 */
namespace API.Request
{
    public class ControllerTokenRequest : ControllerRequest
    {
        public ControllerTokenRequest(string pToken)
        {
            Params.Add("Token", pToken);
        }
    }
}
