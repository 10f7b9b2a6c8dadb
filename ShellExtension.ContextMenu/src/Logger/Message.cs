using System;
using System.IO;
using ShellExtension.Data;

namespace ShellExtension.Logger
{
    /// <summary>
    /// The shell extensions' log: one line per message in shellextension.log beside the shell
    /// database. A failure to write is dropped, so logging never breaks the explorer.
    /// </summary>
    public static class Message
    {
        static readonly object fileLock = new object();

        public static string LogPath => Path.Combine(Path.GetDirectoryName(ShellDatabase.DefaultPath), "shellextension.log");

        public static void Log(string pMessage)
        {
            Write("INFO", pMessage);
        }

        public static void Error(string pMessage, Exception pException)
        {
            Write("ERROR", pMessage + (pException == null ? "" : ": " + pException.Message));
        }

        static void Write(string pLevel, string pMessage)
        {
            try
            {
                lock (fileLock)
                {
                    File.AppendAllText(LogPath, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, pLevel, pMessage, Environment.NewLine));
                }
            }
            catch
            {
            }
        }
    }
}
