/*
 * Base exception for business-layer errors, with an optional inner cause.
 */
using System;

namespace Service.Runtime.Business
{
    public class BusinessException : Exception
    {
        public BusinessException(string message) : base(message) { }

        public BusinessException(string message, Exception inner) : base(message, inner) { }
    }
}
