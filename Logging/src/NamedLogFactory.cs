using System.IO;

namespace Logging
{
    /// <summary>
    /// Creates text logs dedicated to one named logger (LogManager.NamedFactory).
    /// </summary>
    public class NamedLogFactory
    {
        /// <summary>
        /// A log written to &lt;path&gt;.log.
        /// </summary>
        public DedicatedNamedTextLog CreateDedicatedNamedTextLog(string name, string path)
        {
            return new DedicatedNamedTextLog(name, ToLocalPath(path) + ".log");
        }

        /// <summary>
        /// A log written to &lt;directory&gt;/&lt;fileName&gt;.log.
        /// </summary>
        public DedicatedNamedTextLog CreateDedicatedNamedTextLog(string name, string directory, string fileName)
        {
            return new DedicatedNamedTextLog(name, Path.Combine(ToLocalPath(directory), fileName + ".log"));
        }

        // Callers build paths with '\'; elsewhere than on Windows that separator becomes the local one.
        private static string ToLocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path?.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
