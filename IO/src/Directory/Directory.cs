/*
 * Static entry point for directory checks. Each call gets its IDirectory through the settable
 * Factory and installs a DefaultDirectoryFactory when Factory is null, so a replacement factory
 * takes effect on the next call.
 */
namespace IO.Directory
{
    public static class Directory
    {
        #region Model
        public static IDirectoryFactory Factory { get; set; }
        #endregion

        #region Lib
        private static IDirectory Dir
        {
            get
            {
                if (Factory == null)
                {
                    Factory = new DefaultDirectoryFactory();
                }
                return Factory.Directory;
            }
        }
        #endregion

        #region Methods
        public static bool Exists(string path)
        {
            return Dir.Exists(path);
        }
        #endregion
    }
}
