namespace SSLTcpLib.Bandwidth
{
    public interface IBandwidthManager
    {
        /// <summary>
        /// Current rates in bytes per second and the turnover period in minutes.
        /// </summary>
        (long Download, long Upload, int TrafficTurnoverInMinutes) GetBandwidthUsage();

        /// <summary>
        /// Limits in bytes per second; 0 means no limit.
        /// </summary>
        void SetBandwidthLimit(long pDownloadBytesPerSecond, long pUploadBytesPerSecond, int pTrafficTurnoverInMinutes);
    }
}
