/*
 * Static logging. Messages go to standard error behind a fixed prefix. When tracing is on, raw
 * traffic bytes are appended to one file per direction under the local application data folder,
 * named with the process id. Debug output appears when either the debug switch or the trace switch
 * is set. AppName should be assigned before the first trace write, because each path is built once
 * and cached.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SSLTunnel
{
    public class Log
    {
        private static bool _blnDebug = false;
        private static bool _blnTrace = false;

        public static String AppName { get; set; }

        /// <summary>
        /// The getter is also true while tracing is on, so tracing implies debug output. The setter
        /// changes only the debug switch, so setting it false leaves debug output on while tracing
        /// is on.
        /// </summary>
        public static bool DebugMessages
        {
            get
            {
                return (_blnDebug || _blnTrace);
            }

            set
            {
                _blnDebug = value;
            }
        }

        public static bool TraceMessages
        {
            get
            {
                return _blnTrace;
            }

            set
            {
                _blnTrace = value;
            }
        }

        private static String _strNetworkToClientLogPath = null;
        private static String _strClientToNetworkLogPath = null;

        private static String NetworkToClientLog
        {
            get
            {
                // Built on first use and then kept for the life of the process, even if AppName
                // changes. A null AppName leaves that path segment empty. The Logs folder is not
                // created here; if it does not exist, the FileStream in the trace method throws
                // and that method logs an error.
                if (String.IsNullOrEmpty(_strNetworkToClientLogPath))
                {
                    _strNetworkToClientLogPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + AppName + Path.DirectorySeparatorChar + "Logs" + Path.DirectorySeparatorChar + "NetworkToClientTrace_" + Process.GetCurrentProcess().Id + ".log";
                    Log.debug("Writing NetworkToClient data to: " + _strNetworkToClientLogPath);
                }
                return _strNetworkToClientLogPath;
            }
        }

        private static String ClientToNetworkLog
        {
            get
            {
                if (String.IsNullOrEmpty(_strClientToNetworkLogPath))
                {
                    _strClientToNetworkLogPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + AppName + Path.DirectorySeparatorChar + "Logs" + Path.DirectorySeparatorChar + "ClientToNetworkTrace_" + Process.GetCurrentProcess().Id + ".log";
                    Log.debug("Writing ClientToNetwork data to: " + _strClientToNetworkLogPath);
                }
                return _strClientToNetworkLogPath;
            }
        }

        /// <summary>
        /// ASCII encoding turns characters outside that range into '?'. Each call opens standard
        /// error again and ends the text with "\n".
        /// </summary>
        private static void write(String s)
        {
            byte[] rec = Encoding.ASCII.GetBytes("SAgent3 - " + s + "\n");
            Console.OpenStandardError().Write(rec, 0, rec.Length);
        }

        public static void debug(String pMsg)
        {
            if (DebugMessages)
            {
                write(pMsg);
            }
        }

        public static void info(String pMsg)
        {
            write(pMsg);
        }

        /// <summary>
        /// Only the innermost exception's message and stack trace are logged, and only at debug
        /// level; the outer exceptions' details are not written.
        /// </summary>
        public static void error(String pMsg, System.Exception pEx = null)
        {
            write(pMsg);
            if (pEx != null)
            {
                while (pEx.InnerException != null)
                {
                    pEx = pEx.InnerException;
                }
                debug(pEx.Message);
                debug(pEx.StackTrace);
            }
        }

        /// <summary>
        /// Appends the first pLength bytes of pBuffer, opening and closing the file on every call.
        /// Write failures are logged and not passed on, so the caller carries on relaying.
        /// </summary>
        public static void traceNetworkToClient(byte[] pBuffer, int pLength)
        {
            if (TraceMessages == false)
            {
                return;
            }
            try
            {
                using (FileStream lStream = new FileStream(NetworkToClientLog, FileMode.Append))
                {
                    lStream.Write(pBuffer, 0, pLength);
                }
            }
            catch (Exception pEx)
            {
                Log.error("Failed to write trace log for NetworkToClient Messages", pEx);
            }
        }

        /// <summary>
        /// Same as traceNetworkToClient, for the other direction and its own file.
        /// </summary>
        public static void traceClientToNetwork(byte[] pBuffer, int pLength)
        {
            if (TraceMessages == false)
            {
                return;
            }
            try
            {
                using (FileStream lStream = new FileStream(ClientToNetworkLog, FileMode.Append))
                {
                    lStream.Write(pBuffer, 0, pLength);
                }
            }
            catch (Exception pEx)
            {
                Log.error("Failed to write trace log for ClientToNetwork Messages", pEx);
            }
        }

    }
}
