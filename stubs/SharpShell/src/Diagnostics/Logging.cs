// Stand-in for SharpShell.Diagnostics.Logging of the SharpShell library.
using System;

namespace SharpShell.Diagnostics
{
    /// <summary>
    /// SharpShell's log; this stand-in writes to stderr.
    /// </summary>
    public static class Logging
    {
        public static void Log(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static void Error(string message, Exception exception = null)
        {
            Console.Error.WriteLine(exception == null ? message : message + ": " + exception);
        }
    }
}
