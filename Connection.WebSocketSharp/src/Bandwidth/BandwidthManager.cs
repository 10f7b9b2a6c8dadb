/*
 * Reports and sets bandwidth figures by passing straight through to the WebSocketSharp
 * BandwidthView and BandwidthConfig singletons. Values set here land in the shared Instance
 * objects, so every reader of those singletons sees them.
 */
using WebSocketSharp.Bandwidth;

namespace Connection.WebSocketSharp.Bandwidth
{
    internal class BandwidthManager : SSLTcpLib.Bandwidth.IBandwidthManager
    {
        public (long Download, long Upload, int TrafficTurnoverInMinutes) GetBandwidthUsage()
        {
            // The rates come from BandwidthView, while SetBandwidthLimit writes BandwidthConfig,
            // so a limit just set need not appear here unchanged.
            return
            (
                BandwidthView.Instance.ControlledDownloadBytesPerSecond,
                BandwidthView.Instance.ControlledUploadBytesPerSecond,
                BandwidthConfig.Instance.TrafficTurnoverInMinutes
             );
        }

        /// <summary>
        /// Values are stored as given, with no range check on zero or negative input.
        /// </summary>
        public void SetBandwidthLimit(long pDownloadBytesPerSecond, long pUploadBytesPerSecond, int pTrafficTurnoverInMinutes)
        {
            BandwidthConfig.Instance.DownloadBytesPerSecond = pDownloadBytesPerSecond;
            BandwidthConfig.Instance.UploadBytesPerSecond = pUploadBytesPerSecond;
            BandwidthConfig.Instance.TrafficTurnoverInMinutes = pTrafficTurnoverInMinutes;
            
                
        }
    }
}
