using System;
using Messaging.Enum;

namespace Messaging.Response
{
    /// <summary>
    /// A reply; TaskID is the ID of the request it answers.
    /// </summary>
    public interface IResponseMessage
    {
        Guid TaskID { get; set; }

        ResponseCode Status { get; set; }
    }
}
