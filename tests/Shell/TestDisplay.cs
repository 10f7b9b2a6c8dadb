using System;
using System.Diagnostics;

namespace SoldeLor.Tests.Shell
{
    /// <summary>
    /// Windows Forms under Mono needs an X display: without one, starts Xvfb for the test run.
    /// </summary>
    public static class TestDisplay
    {
        static readonly object gate = new object();
        static Process xvfb;

        public static void Ensure()
        {
            lock (gate)
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                {
                    return;
                }
                // -displayfd picks a free display and writes its number once the server is ready;
                // the shell around it stops the server when this process is gone.
                var script = "Xvfb -displayfd 1 -nolisten tcp & x=$!; while kill -0 " + Process.GetCurrentProcess().Id + " 2>/dev/null; do sleep 1; done; kill $x";
                xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine().Trim());
            }
        }
    }
}
