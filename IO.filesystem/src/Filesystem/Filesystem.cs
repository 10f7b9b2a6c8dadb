namespace IO.filesystem.Filesystem
{
    /// <summary>
    /// Global access point; Instance stays null until Init is called.
    /// </summary>
    public static class Filesystem
    {
        /// <summary>
        /// The static filesystem starts at the workspace roots.
        /// </summary>
        public static IFilesystem Instance { get; private set; }
  
        public static void Init(IFilesystem filesystem)
        {
            Instance = filesystem;
        }
    }
}
