/*
 * IResponse is the constraint on every sender and factory type. Response stores Status and
 * Message. Subclasses need a (Status, string) constructor and, for success, a (Status, string,
 * XmlNode) one, because they are built by reflection.
 */
namespace API.Response
{
    public interface IResponse
    {
        string Message { get; }
        Status Status { get; }
    }

    public abstract class Response : IResponse
    {
        public Status Status
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public Response(Status pStatus, string pMessage)
        {
            this.Status = pStatus;
            Message = pMessage;
        }
    }
}
