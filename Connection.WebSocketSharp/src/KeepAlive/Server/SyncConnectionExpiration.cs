/*
 * One tracked client and the time of its last alive signal, for the server keep-alive check.
 */
using Connection.WebSocketSharp.Client;
using System;

namespace Connection.WebSocketSharp.KeepAlive.Server
{
    internal class SyncConnectionExpiration
    {
        /// <summary>
        /// Static, so one interval covers all instances; the ServerKeepAliveMonitor constructor
        /// overwrites it.
        /// </summary>
        public static TimeSpan ExpirationInterval = TimeSpan.FromSeconds(300);

        public IWebSocketSharpClientConnection Client { get; private set; }

        public DateTime LastAliveSignal { get; private set; } = DateTime.Now;

        public SyncConnectionExpiration(IWebSocketSharpClientConnection client)
        {
            this.Client = client;
        }

        /// <summary>
        /// Strictly greater: with 300 seconds, a gap of exactly 300 is not expired, but 301 is.
        /// </summary>
        public bool HasExpired(DateTime now) => (now - this.LastAliveSignal) > ExpirationInterval;

        public void Update() => this.LastAliveSignal = DateTime.Now;

        public void Update(DateTime dateTime) => this.LastAliveSignal = dateTime;
    }
}
