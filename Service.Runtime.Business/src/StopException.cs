/*
 * Thrown by BusinessController.Stop, wrapping the failure, after logging it and retrying the
 * cancel.
 */
using System;

namespace Service.Runtime.Business
{
    public class StopException : BusinessException
    {
        public StopException(string message) : base(message) { }

        public StopException(string message, Exception inner) : base(message, inner) { }
    }
}
