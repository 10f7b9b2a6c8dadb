namespace IO.filesystem.windows
{
    /// <summary>
    /// Commonly used log definitions for this app
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// TAG String used for tagging logging messages
        /// </summary>
        public static readonly string TAG = "FilesystemWindows";
    }
}
