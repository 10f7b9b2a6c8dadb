using System;

namespace Utils
{
    public enum OSPlatform
    {
        Windows,
        OSX,
        Linux
    }

    /// <summary>
    /// The operating system this process runs on.
    /// </summary>
    public static class CurrentEnvironment
    {
        public static OSPlatform Platform
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Unix:
                        // Mono reports macOS as Unix too; only macOS has /System/Library.
                        return System.IO.Directory.Exists("/System/Library/CoreServices") ? OSPlatform.OSX : OSPlatform.Linux;
                    case PlatformID.MacOSX:
                        return OSPlatform.OSX;
                    default:
                        return OSPlatform.Windows;
                }
            }
        }
    }
}
