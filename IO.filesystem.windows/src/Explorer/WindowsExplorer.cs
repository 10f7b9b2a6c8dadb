using System;
using System.Runtime.InteropServices;

namespace IO.filesystem.windows.Explorer
{
    /// <summary>
    /// Tells the Windows shell that an item changed, so Explorer redraws it (its icon overlay or
    /// its content). Off Windows there is no Explorer and nothing is done.
    /// </summary>
    public static class WindowsExplorer
    {
        private const int SHCNE_UPDATEITEM = 0x00002000;
        private const uint SHCNF_PATHW = 0x0005;
        private const uint SHCNF_FLUSHNOWAIT = 0x3000;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, string dwItem1, IntPtr dwItem2);

        public static void Refresh(string fullPath)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || string.IsNullOrEmpty(fullPath))
            {
                return;
            }
            try
            {
                SHChangeNotify(SHCNE_UPDATEITEM, SHCNF_PATHW | SHCNF_FLUSHNOWAIT, fullPath, IntPtr.Zero);
            }
            catch (Exception)
            {
                // A refresh is cosmetic; a shell that does not answer must not stop the watcher.
            }
        }
    }
}
