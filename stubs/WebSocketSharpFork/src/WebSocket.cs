// Stand-in for the websocket-sharp fork's WebSocket: the served WebSocket with the fork's members
// (CheckConnectionActivity, SetProxy(ProxySettings), bandwidth accounting) and its event types.
extern alias served;

using System;
using WebSocketSharp.Bandwidth;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    public enum WebSocketState : ushort
    {
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3
    }

    public class WebSocket : served::WebSocketSharp.WebSocket
    {
        /// <summary>
        /// How long after the last frame in or out the connection still counts as active.
        /// </summary>
        public static TimeSpan ActivityInterval = TimeSpan.FromSeconds(30);

        private long lastActivityTicks = DateTime.UtcNow.Ticks;
        private readonly object sendGate = new object();
        private Task sending = Task.FromResult(true);

        public new event EventHandler OnOpen;
        public new event EventHandler<MessageEventArgs> OnMessage;
        public new event EventHandler<ErrorEventArgs> OnError;
        public new event EventHandler<CloseEventArgs> OnClose;

        public WebSocket(string url, params string[] protocols) : base(url, protocols)
        {
            base.OnOpen += (s, e) =>
            {
                this.Touch();
                this.OnOpen?.Invoke(this, e);
            };
            base.OnMessage += (s, e) =>
            {
                this.Touch();
                if (e.IsBinary || e.IsText)
                {
                    BandwidthAccounting.Received(e.RawData.Length);
                }

                this.OnMessage?.Invoke(this, new MessageEventArgs(e));
            };
            base.OnError += (s, e) => this.OnError?.Invoke(this, new ErrorEventArgs(e));
            base.OnClose += (s, e) => this.OnClose?.Invoke(this, new CloseEventArgs(e));
        }

        public new WebSocketState ReadyState => (WebSocketState)base.ReadyState;

        /// <summary>
        /// Returns at once; the frames go out one after another in the order of the calls (the
        /// served SendAsync may reorder them). With an upload limit set, a frame that would exceed
        /// it waits for the next second.
        /// </summary>
        public new void SendAsync(byte[] data, Action<bool> completed)
        {
            lock (this.sendGate)
            {
                this.sending = this.sending.ContinueWith(_ =>
                {
                    bool sent = false;
                    try
                    {
                        BandwidthAccounting.Sent(data.Length);
                        this.Touch();
                        base.Send(data);
                        sent = this.ReadyState == WebSocketState.Open;
                    }
                    catch (Exception)
                    {
                    }

                    completed?.Invoke(sent);
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// True while a frame went in or out within ActivityInterval.
        /// </summary>
        public bool CheckConnectionActivity()
        {
            return DateTime.UtcNow.Ticks - Interlocked.Read(ref this.lastActivityTicks) < ActivityInterval.Ticks;
        }

        /// <summary>
        /// The served library tunnels through an HTTP proxy only (CONNECT); other methods throw.
        /// </summary>
        public void SetProxy(ProxySettings settings)
        {
            if (settings.Method != ProxyMethods.Http)
            {
                throw new NotSupportedException("Proxy method " + settings.Method + " is not supported; only Http.");
            }

            base.SetProxy("http://" + settings.Host + ":" + settings.Port, settings.User, settings.Password);
        }

        internal void Touch() => Interlocked.Exchange(ref this.lastActivityTicks, DateTime.UtcNow.Ticks);
    }

    /// <summary>
    /// Fork members for the served WebSocket a server session runs on.
    /// </summary>
    public static class WebSocketExtensions
    {
        public static bool CheckConnectionActivity(this served::WebSocketSharp.WebSocket webSocket)
        {
            if (webSocket is WebSocket fork)
            {
                return fork.CheckConnectionActivity();
            }

            return Server.WebSocketBehavior.CheckActivity(webSocket);
        }
    }
}
