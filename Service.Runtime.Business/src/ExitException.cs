/*
 * When AppController catches this, it raises its Exit event instead of rethrowing.
 */
using System;

namespace Service.Runtime.Business
{
    public class ExitException : BusinessException
    {
        public ExitException(string message) : base(message) { }

        public ExitException(string message, Exception inner) : base(message, inner) { }
    }
}
