/*
 * Contract for the one-shot client timeout that OutClient arms, rearms and disposes.
 */
using System;

namespace Connection.WebSocketSharp.KeepAlive.Client
{
    internal interface IClientKeepAliveMonitor
    {
        event EventHandler TimeoutReceived;
        void Dispose();
        void Reset();
        void Start();
        void Stop();
    }
}
