// Stand-in for the websocket-sharp fork's WebSocketBehavior: the served behaviour plus
// ConnectionState, Close() and the fork's event data types; it also keeps the session's activity
// and bandwidth accounts.
extern alias served;

using System;
using System.Runtime.CompilerServices;
using WebSocketSharp.Bandwidth;

namespace WebSocketSharp.Server
{
    public abstract class WebSocketBehavior : served::WebSocketSharp.Server.WebSocketBehavior
    {
        private class Activity
        {
            public DateTime Last = DateTime.UtcNow;
        }

        private static readonly ConditionalWeakTable<served::WebSocketSharp.WebSocket, Activity> activities =
            new ConditionalWeakTable<served::WebSocketSharp.WebSocket, Activity>();

        public WebSocketState ConnectionState => (WebSocketState)this.State;

        /// <summary>
        /// Closes this session's socket; a socket already closing or closed is left as it is.
        /// </summary>
        protected void Close()
        {
            this.Context?.WebSocket.Close();
        }

        protected new void Send(byte[] data)
        {
            BandwidthAccounting.Sent(data.Length);
            Touch(this.Context?.WebSocket);
            base.Send(data);
        }

        protected sealed override void OnMessage(served::WebSocketSharp.MessageEventArgs e)
        {
            Touch(this.Context?.WebSocket);
            if (e.IsBinary || e.IsText)
            {
                BandwidthAccounting.Received(e.RawData.Length);
            }

            this.OnMessage(new MessageEventArgs(e));
        }

        protected sealed override void OnError(served::WebSocketSharp.ErrorEventArgs e)
        {
            this.OnError(new ErrorEventArgs(e));
        }

        protected sealed override void OnClose(served::WebSocketSharp.CloseEventArgs e)
        {
            this.OnClose(new CloseEventArgs(e));
        }

        protected virtual void OnMessage(MessageEventArgs e)
        {
        }

        protected virtual void OnError(ErrorEventArgs e)
        {
        }

        protected virtual void OnClose(CloseEventArgs e)
        {
        }

        internal static bool CheckActivity(served::WebSocketSharp.WebSocket webSocket)
        {
            return webSocket != null && activities.TryGetValue(webSocket, out Activity activity)
                && DateTime.UtcNow - activity.Last < WebSocket.ActivityInterval;
        }

        private static void Touch(served::WebSocketSharp.WebSocket webSocket)
        {
            if (webSocket != null)
            {
                activities.GetValue(webSocket, w => new Activity()).Last = DateTime.UtcNow;
            }
        }
    }
}
