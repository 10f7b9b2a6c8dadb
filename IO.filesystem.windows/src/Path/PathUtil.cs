using Logging;
using System;
using IO.Path;
using System.IO;

namespace IO.filesystem.windows.Path
{
    internal static class PathUtil
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(PathUtil));

        public static bool IsWindowsFilestreamPath(IPath path)
        {
            return IsWindowsFilestreamPath(path.Relative);
        }

        /// <summary>
        /// Any colon counts, including a drive letter, so only relative paths should be passed.
        /// Example: "a.txt:Zone.Identifier" gives true.
        /// </summary>
        public static bool IsWindowsFilestreamPath(string relativePath)
        {
            //ignore filestreams
            //Note that this may make any action with : on the filesystem to fail!
            //On Windows this is a good workarround in order to get those filestreams working;
            //elsewhere ':' is an ordinary file name character
            if (System.IO.Path.DirectorySeparatorChar == '\\' && relativePath.Contains(":"))
            {
                return true;
            }
            return false;
        }

        public static string ExpandShortPathName(string pShortName)
        {
            try
            {
                // Optimize when there is no short path
                if (string.IsNullOrEmpty(pShortName) || !pShortName.Contains("~"))
                    return pShortName;

                // Check if the short path is really starting path segment
                if (pShortName.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    var filename = pShortName.Substring(pShortName.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    if (filename.StartsWith("~", StringComparison.Ordinal))
                    {
                        log.Warn("Don't expand shortname on " + pShortName + " filename = " + filename + " because it starts with a ~");
                        return pShortName;
                    }
                }

                // Check if short path actually exists.
                if(!IO.File.File.Exists(pShortName) && !IO.Directory.Directory.Exists(pShortName))
                    return pShortName;

                return System.IO.Path.GetFullPath(pShortName);
            }
            catch (Exception ) { }
            return pShortName;
        }
    }
}
