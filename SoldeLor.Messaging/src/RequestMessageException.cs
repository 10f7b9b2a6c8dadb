/*
 * Exceptions for failed request messages. They may carry the ID of the request. The timeout
 * subclass also records how many seconds it waited, and every one of its four constructors
 * overwrites the -1 initializer with the caller's value.
 */
using System;

namespace SoldeLor.Messaging
{
    public class RequestMessageException : Exception
    {
        /// <summary>
        /// Null unless one of the ID-taking constructors is used; the private setter keeps it fixed
        /// afterwards.
        /// </summary>
        public Guid? ID { get; private set; }

        public RequestMessageException(string message) : base(message)
        {
        }

        public RequestMessageException(string message, Exception inner) : base(message, inner)
        {
        }

        public RequestMessageException(string message, Guid ID) : base(message)
        {
            this.ID = ID;
        }

        public RequestMessageException(string message, Exception inner, Guid ID) : base(message, inner)
        {
            this.ID = ID; 
        }
    }
    public class RequestMessageTimeoutException : RequestMessageException
    {
        /// <summary>
        /// Each constructor below assigns this, so -1 is never the value after construction unless
        /// the caller passes it.
        /// </summary>
        public double TimeoutInSeconds { get; set; } = -1;

        public RequestMessageTimeoutException(double timeoutInSeconds, string message) : base(message)
        {
            this.TimeoutInSeconds = timeoutInSeconds;
        }

        public RequestMessageTimeoutException(double timeoutInSeconds, string message, Exception inner) : base(message, inner)
        {
            this.TimeoutInSeconds = timeoutInSeconds;
        }

        public RequestMessageTimeoutException(double timeoutInSeconds, string message, Guid ID) : base(message, ID)
        {
            this.TimeoutInSeconds = timeoutInSeconds;
        }

        public RequestMessageTimeoutException(double timeoutInSeconds, string message, Exception inner, Guid ID) : base(message, inner, ID)
        {
            this.TimeoutInSeconds = timeoutInSeconds;
        }
    }
}
