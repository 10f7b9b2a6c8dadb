using System;
using System.Runtime.InteropServices;

namespace BelnoZo.Presentation
{
    /// <summary>
    /// Gives the windowed client a console for its output.
    /// </summary>
    public static class ConsoleManager
    {
        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_SHOW = 5;

        /// <summary>
        /// On Windows opens a console (or shows the one the process has); elsewhere the process
        /// already writes to the terminal it was started from.
        /// </summary>
        public static void Show()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            IntPtr console = GetConsoleWindow();
            if (console == IntPtr.Zero)
            {
                AllocConsole();
                return;
            }
            ShowWindow(console, SW_SHOW);
        }
    }
}
