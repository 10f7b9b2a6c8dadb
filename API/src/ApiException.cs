/*
 * Exception that carries an API Status, which Sender copies into an error response along with the
 * message.
 */
using System;

namespace API
{
    public class ApiException : Exception
    {
        public Status Status { get; private set; }
        public ApiException(Status pStatus, string pMessage) : base(pMessage)
        {
            Status = pStatus;
        }

        /// <summary>
        /// Wrapping another exception always yields Status.Error.
        /// </summary>
        public ApiException(string message, Exception inner) : base(message, inner)
        {
            Status = Status.Error;
        }
    }
}
