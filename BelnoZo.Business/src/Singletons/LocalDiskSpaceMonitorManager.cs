/*
 * Holds the client's single local disk-space monitor. Monitor stays null until Initialize stores
 * one, and a later call to Initialize replaces it.
 */
using IO.filesystem.Monitor;
using Utils;

namespace BelnoZo.Business.Singletons
{
    /// <summary>
    /// Holds the client's one local disk-space monitor.
    /// </summary>
    public class LocalDiskSpaceMonitorManager : Singleton<LocalDiskSpaceMonitorManager>
    {
        private LocalDiskSpaceMonitorManager()
        {
        }

        public ILocalDiskSpaceMonitor Monitor { get; private set; }

        public void Initialize(ILocalDiskSpaceMonitor pMonitor)
        {
            Monitor = pMonitor;
        }
    }
}
