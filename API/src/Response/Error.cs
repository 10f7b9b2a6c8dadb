/*
 * Generic reply that holds only Status and Message and parses no body.
 */
namespace API.Response
{
    public class Error : Response
    {
        public Error(Status pStatus, string pMessage) : base(pStatus, pMessage)
        {
        }
    }
}
