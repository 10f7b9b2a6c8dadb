/*
 * Business exception for initialization errors, taking a message and optionally the exception
 * behind it.
 */
using System;

namespace Service.Runtime.Business
{
    public class InitializationException : BusinessException
    {
        public InitializationException(string message) : base(message) { }

        public InitializationException(string message, Exception inner) : base(message, inner) { }
    }
}
