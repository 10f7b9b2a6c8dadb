using System;
using IO.Path;
using Logging;
using System.IO;

namespace IO.filesystem.windows.Path
{
    public static class WindowsPathHelper
    {
        /// <summary>
        /// Get root of a windows type path (d:\) -> d:\ - (d:\test\) -> (d:\)
        /// </summary>
        /// <param name="path">windows type path</param>
        /// <returns></returns>
        public static string GetRoot(string path)
        {
            // Cuts at the first backslash only. Example: "d:\test\x" gives "d:\". Both "d:" and
            // "d:\" come back unchanged.
            var index = path.IndexOf('\\');
            if (index == -1 || index == (path.Length - 1))
            {
                return path;
            }
            else
            {
                return path.Substring(0, index + 1);
            }
        }
    }
}
