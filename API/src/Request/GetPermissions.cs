/*
 * Permission lookup that sends Token, Email and the workspace as FileserverName; Path is added
 * only when it holds non-whitespace text.
 */
namespace API.Request
{
    public class GetPermissions : ControllerTokenRequest
    {
        public GetPermissions(string token, string email, string workspaceName, string path = null) : base(token)
        {
            Params.Add("Email", email);
            Params.Add("FileserverName", workspaceName);

            if (!string.IsNullOrWhiteSpace(path))
            {
                Params.Add("Path", path);
            }
        }
    }
}
