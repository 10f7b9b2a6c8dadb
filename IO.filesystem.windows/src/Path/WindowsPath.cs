using IO.Path;
using System;

namespace IO.filesystem.windows.Path
{
    /// <summary>
    /// On Windows, Absolute gets the \\?\ prefix at 248 characters or more. Relative never keeps the prefix.
    /// </summary>
    public class WindowsPath : IO.Path.Path
    {
        /// <summary>
        /// Example: a 248-character absolute path gets the prefix and a 247-character one does not.
        /// </summary>
        private static readonly int PATH_TOO_LONG_SIZE = 248;
        public static readonly string PATH_TOO_LONG_STRING = @"\\?\";
        private static string defaultDriveLetter = "";
        private string absolute = "";
        private string relative = "";

        public override string Absolute { get { return absolute; } protected set { absolute = value; } }
        public override string Relative { get { return relative; } protected set { relative = value; } }

        /// <summary>
        /// Null or empty clears the default. Any other value must be exactly one letter, or
        /// InvalidOperationException is thrown.
        /// </summary>
        public static string DefaultDriveLetter
        {
            get { return defaultDriveLetter; }
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    defaultDriveLetter = value;
                    return;
                }

                if(value.Length > 1)
                {
                    throw new InvalidOperationException("The default drive letter can only be one character");
                }

                if(!char.IsLetter(value[0]))
                {
                    throw new InvalidOperationException("The default drive letter can only be a letter");
                }

                defaultDriveLetter = value;
            }
        }
        
        private WindowsPath() { }

        public static WindowsPath CreateFromAbsolutePath(string root, string absolutePath)
        {
            // remove prefix because we will add it later again in UpdateTooLong() if needed (also prevents double prefix)
            if(absolutePath.StartsWith(PATH_TOO_LONG_STRING))
            {
                absolutePath = absolutePath.Substring(PATH_TOO_LONG_STRING.Length);
            }

            // when there is no drive letter in the root and no drive letter in the absolute path and there is a default drive letter given, make the path absolute
            // (that happens on the mac server where the path should be absolute from the unix perspective, but could then never be reached on windows side because it is not absolute from windows perspective)
            if (!string.IsNullOrEmpty(defaultDriveLetter) && !root.Contains(@":\") && !absolutePath.Contains(@":\"))
            {
                absolutePath = DefaultDriveLetter + @":\" + absolutePath;
            }

            WindowsPath windowsPath = new WindowsPath();
            windowsPath.InitializeFromAbsolute(root, absolutePath);
            // Must run after initialization because it works on the computed Absolute and
            // Relative.
            windowsPath.UpdateTooLong();
            return windowsPath;
        }

        public static WindowsPath CreateFromRelativePath(string root, string relativePath)
        {
            WindowsPath windowsPath = new WindowsPath();
            windowsPath.InitializeFromRelative(root, relativePath);
            windowsPath.UpdateTooLong();
            return windowsPath;
        }

        /// <summary>
        /// Idempotent: the prefix is removed from Relative and added to Absolute only when not
        /// already present.
        /// </summary>
        private void UpdateTooLong()
        {
            if(Relative.StartsWith(PATH_TOO_LONG_STRING))
            {
                Relative = Relative.Substring(PATH_TOO_LONG_STRING.Length);
            }
            if(!Absolute.StartsWith(PATH_TOO_LONG_STRING))
            {
                Absolute = IsTooLong(Absolute) ? PATH_TOO_LONG_STRING + Absolute : Absolute;
            }
        }

        private bool IsTooLong(string path)
        {
            // The prefix is a Windows API convention; elsewhere it would make the path unusable.
            return System.IO.Path.DirectorySeparatorChar == '\\' && path.Length >= PATH_TOO_LONG_SIZE;
        }

        protected override IPath GetNewPathInstance(string root, string absolutePath)
        {
            // remove prefix because we will add it later again in UpdateTooLong() if needed (also prevents double prefix)
            if(absolutePath.StartsWith(PATH_TOO_LONG_STRING))
            {
                absolutePath = absolutePath.Substring(PATH_TOO_LONG_STRING.Length);
            }
            return CreateFromAbsolutePath(root, absolutePath);
        }

        public override IRelativePath ToRelativePath()
        {
            return new WindowsRelativePath(Relative);
        }
    }
}
