/*
 * Static front for file queries. Each call gets its IFile through the settable Factory and
 * installs DefaultFileFactory while Factory is null, so assigning a new factory redirects later
 * calls.
 */
using System.IO;

namespace IO.File
{
    public static class File
    {
        #region Model
        public static IFileFactory Factory { get; set; }
        #endregion

        #region Lib
        private static IFile Fi
        {
            get
            {
                if (Factory == null)
                {
                    Factory = new DefaultFileFactory();
                }
                return Factory.File;
            }
        }
        #endregion

        #region Methods
        public static bool Exists(string path)
        {
            return Fi.Exists(path);
        }

        /// <summary>
        /// Fully qualified because IO.File declares its own FileAttributes enum, which would
        /// otherwise be the one picked.
        /// </summary>
        public static System.IO.FileAttributes GetAttributes(string path)
        {
            return Fi.GetAttributes(path);
        }
        #endregion
    }
}
