// Stand-in for the websocket-sharp fork's event data: wraps the served library's.
extern alias served;

using System;

namespace WebSocketSharp
{
    public class MessageEventArgs : EventArgs
    {
        private readonly served::WebSocketSharp.MessageEventArgs inner;

        internal MessageEventArgs(served::WebSocketSharp.MessageEventArgs pInner)
        {
            this.inner = pInner;
        }

        public string Data => this.inner.Data;
        public byte[] RawData => this.inner.RawData;
        public bool IsText => this.inner.IsText;
        public bool IsBinary => this.inner.IsBinary;
        public bool IsPing => this.inner.IsPing;
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(served::WebSocketSharp.ErrorEventArgs pInner)
        {
            Message = pInner.Message;
            Exception = pInner.Exception;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(served::WebSocketSharp.CloseEventArgs pInner)
        {
            Code = pInner.Code;
            Reason = pInner.Reason;
            WasClean = pInner.WasClean;
        }

        public ushort Code { get; private set; }
        public string Reason { get; private set; }
        public bool WasClean { get; private set; }
    }
}
