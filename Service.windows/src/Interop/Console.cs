/*
 * Shows or hides this process's console window through Win32 calls, so the installer window can
 * run without a visible console.
 */
using System;
using System.Runtime.InteropServices;

namespace Service.windows.Interop
{
	/// <summary>
	/// Allows showing/hiding of the console.
	/// </summary>
	public static class Console
	{
		[DllImport("kernel32.dll")]
		private static extern IntPtr GetConsoleWindow();

		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		/// <summary>
		/// 0 and 5 are the Win32 nCmdShow values for hiding a window and for showing and activating
		/// it.
		/// </summary>
		private const int SW_HIDE = 0;
		private const int SW_SHOW = 5;

		public static void Show()
		{
			IntPtr console = GetConsoleWindow();

			ShowWindow(console, SW_SHOW);
		}

		public static void Hide()
		{
			IntPtr console = GetConsoleWindow();

			ShowWindow(console, SW_HIDE);
		}
	}
}
