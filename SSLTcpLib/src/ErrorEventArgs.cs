/*
 * Carries a connection error to ConnectionError handlers: an exception and a message. Both are set
 * once by the constructor and are read-only outside the class.
 */
using System;

namespace SSLTcpLib
{
    public interface IErrorEventArgs
    {
        Exception Exception { get; }

        string Message { get; }
    }

    public class ErrorEventArgs : EventArgs, IErrorEventArgs
    {
        public Exception Exception { get; private set; }

        public string Message { get; private set; }

        public ErrorEventArgs(Exception pException, string pMessage)
        {
            Exception = pException;
            Message = pMessage;
        }
    }
}
