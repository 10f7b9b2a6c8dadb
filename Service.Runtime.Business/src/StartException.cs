/*
 * Thrown by both controllers when starting fails, wrapping the underlying cause.
 */
using System;

namespace Service.Runtime.Business
{
    public class StartException : BusinessException
    {
        public StartException(string message) : base(message) { }

        public StartException(string message, Exception inner) : base(message, inner) { }
    }
}
