/*
 * Controller request sending Task Logon with Email and Password parameters.
 */
namespace API.Request
{
    public class Logon : ControllerRequest
    {
        public Logon(string pEmail, string pPassword)
        {
            Params.Add("Email", pEmail);
            Params.Add("Password", pPassword);
        }
    }
}
