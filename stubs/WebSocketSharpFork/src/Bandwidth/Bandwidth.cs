// Stand-in for the websocket-sharp fork's process-wide bandwidth settings and view; the served
// library has neither, so the fork's WebSocket and WebSocketBehavior count the bytes here.
using System;
using System.Threading;

namespace WebSocketSharp.Bandwidth
{
    /// <summary>
    /// Limits for all connections of the process, in bytes per second; 0 means no limit.
    /// </summary>
    public class BandwidthConfig
    {
        public static BandwidthConfig Instance { get; } = new BandwidthConfig();

        public long DownloadBytesPerSecond { get; set; }

        public long UploadBytesPerSecond { get; set; }

        public int TrafficTurnoverInMinutes { get; set; }

        /// <summary>
        /// Bytes are counted only while this is on.
        /// </summary>
        public bool MonitoringEnabled { get; set; }
    }

    /// <summary>
    /// Measured rates of all monitored connections: the bytes of the last whole second.
    /// </summary>
    public class BandwidthView
    {
        public static BandwidthView Instance { get; } = new BandwidthView();

        public long ControlledDownloadBytesPerSecond => BandwidthAccounting.Download.Rate();

        public long ControlledUploadBytesPerSecond => BandwidthAccounting.Upload.Rate();
    }

    internal class BandwidthAccounting
    {
        internal static readonly BandwidthAccounting Download = new BandwidthAccounting();
        internal static readonly BandwidthAccounting Upload = new BandwidthAccounting();

        private readonly object gate = new object();
        private long second;
        private long bytesThisSecond;
        private long bytesLastSecond;

        internal static void Sent(long count) => Upload.Count(count, BandwidthConfig.Instance.UploadBytesPerSecond);

        internal static void Received(long count) => Download.Count(count, BandwidthConfig.Instance.DownloadBytesPerSecond);

        /// <summary>
        /// Adds the bytes to the current second. With a limit, a caller whose bytes would go over
        /// it waits for the next second (the receive loop waiting holds back the sender).
        /// </summary>
        private void Count(long count, long limit)
        {
            if (!BandwidthConfig.Instance.MonitoringEnabled)
            {
                return;
            }

            while (true)
            {
                int wait;
                lock (this.gate)
                {
                    this.Roll();
                    if (limit <= 0 || this.bytesThisSecond == 0 || this.bytesThisSecond + count <= limit)
                    {
                        this.bytesThisSecond += count;
                        return;
                    }

                    wait = 1000 - (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond % 1000);
                }

                Thread.Sleep(Math.Max(1, wait));
            }
        }

        internal long Rate()
        {
            lock (this.gate)
            {
                this.Roll();
                return this.bytesLastSecond;
            }
        }

        private void Roll()
        {
            long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
            if (now != this.second)
            {
                this.bytesLastSecond = now == this.second + 1 ? this.bytesThisSecond : 0;
                this.bytesThisSecond = 0;
                this.second = now;
            }
        }
    }
}
